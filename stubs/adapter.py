#!/usr/bin/env python3
"""Stand-in for the USB programming adapter, a device that is not rebuilt here.

It opens a pseudo-terminal, links it under the given path (such as <dir>/ttyUSB0, for the program's
SERIAL_PORT_DIR) and answers each request frame whose checksum holds with the identify reply of
shared/adapter-protocol.md:  02 LEN STB TYPE 00 VERSION serial 00 description CRC
Each request it gets is printed as the hex bytes that came over the wire. Checksum and escapes are
its own code, not the program's classes.

    python3 stubs/adapter.py LINK SERIAL DESCRIPTION [--type N] [--version N] [--bad-crc | --silent]
"""
import argparse
import os
import pty
import signal
import sys
import tty

STX = 0x02
CRC_FOR_STX = 8  # what a checksum of 0x02 becomes (NumberSource.ew(8) in the program's stand-in)


def checksum(data):
    value = 0
    for byte in data:
        value <<= 1
        if value > 0xFF:
            value -= 0xFF
        value += byte
        if value > 0xFF:
            value -= 0xFF
    result = 0xFF - value
    return CRC_FOR_STX if result == STX else result


def escape(frame):
    """Every 0x02 after the length byte is followed by a 0x00."""
    out = bytearray(frame[:2])
    for byte in frame[2:]:
        out.append(byte)
        if byte == STX:
            out.append(0x00)
    return bytes(out)


def take_frame(raw):
    """Returns (frame without escapes, its bytes as sent, the rest), or (None, None, what to keep)."""
    start = raw.find(bytes([STX]))
    if start < 0:
        return None, None, b""
    raw = raw[start:]
    if len(raw) < 2:
        return None, None, raw
    frame, i = bytearray(raw[:2]), 2
    while len(frame) < raw[1]:
        if i >= len(raw) or (raw[i] == STX and i + 1 >= len(raw)):
            return None, None, raw
        frame.append(raw[i])
        i += 2 if raw[i] == STX else 1
    return bytes(frame), raw[:i], raw[i:]


def reply(stb, args):
    body = bytes([stb, args.type, 0x00, args.version]) + args.serial.encode("ascii") + b"\0" \
        + args.description.encode("ascii")
    frame = bytes([STX, len(body) + 3]) + body
    crc = checksum(frame)
    if args.bad_crc:
        crc = 0x01 if crc != 0x01 else 0x03
    return escape(frame + bytes([crc]))


def main():
    parser = argparse.ArgumentParser(description="Stand-in adapter on a pseudo-terminal.")
    parser.add_argument("link", help="path to link the terminal under, such as /tmp/ports/ttyUSB0")
    parser.add_argument("serial", help="serial number text")
    parser.add_argument("description", help="description text")
    parser.add_argument("--type", type=int, default=1, help="module type byte")
    parser.add_argument("--version", type=int, default=2, help="version byte: V1=1, V2=2, V3=3")
    quirk = parser.add_mutually_exclusive_group()
    quirk.add_argument("--bad-crc", action="store_true", help="reply with a wrong checksum")
    quirk.add_argument("--silent", action="store_true", help="never reply")
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("adapter on " + args.link, flush=True)
    try:
        pending = b""
        while True:
            pending += os.read(master, 256)
            frame, sent, pending = take_frame(pending)
            while frame is not None:
                print(sent.hex(" "), flush=True)
                if not args.silent and checksum(frame[:-1]) == frame[-1]:
                    os.write(master, reply(frame[2], args))
                frame, sent, pending = take_frame(pending)
    finally:
        os.remove(args.link)


if __name__ == "__main__":
    main()
