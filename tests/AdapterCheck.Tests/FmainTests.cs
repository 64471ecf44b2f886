using System.Windows.Forms;
using Xunit;

namespace AdapterCheck.Tests
{
    public class FmainTests
    {
        [Fact]
        public void StartShowsTitleButtonAndEmptyLabel()
        {
            using (Fmain form = new Fmain())
            {
                form.Show();
                Assert.Equal("checkAdapter", form.Text);
                Assert.Equal("Check Adapter", form.Controls["bt_CheckAdapter"].Text);
                Label label = (Label)form.Controls["lb_main"];
                Assert.Equal(BorderStyle.Fixed3D, label.BorderStyle);
                Assert.Equal("", label.Text);
            }
        }
    }
}
