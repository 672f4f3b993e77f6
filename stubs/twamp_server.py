#!/usr/bin/env python3
"""STAND-IN for a TWAMP measurement peer (RFC 4656 / RFC 5357), run on this machine.

TWAMP-Control on TCP 862 of 127.0.0.1 and ::1, unauthenticated mode only: Server-Greeting,
Set-Up-Response, Server-Start, then Request-TW-Session -> Accept-Session (a UDP port bound on the
control connection's address), Start-Sessions -> Start-Ack, Stop-Sessions. The session-reflector
answers each TWAMP-Test packet as RFC 5357 section 4.2.1 says, until Stop-Sessions, the end of the
control connection or 30 s without test packets.
"""
import os
import socket
import struct
import threading
import time

PORT = 862
NTP_OFFSET = 2208988800
IDLE_SECONDS = 30


def ntp_now():
    now = time.time()
    return struct.pack("!II", int(now) + NTP_OFFSET, int((now % 1) * 2 ** 32))


def read(conn, size):
    data = b""
    while len(data) < size:
        chunk = conn.recv(size - len(data))
        if not chunk:
            raise EOFError
        data += chunk
    return data


def reflect(udp, stop):
    ipv6 = udp.family == socket.AF_INET6
    if ipv6:
        udp.setsockopt(socket.IPPROTO_IPV6, socket.IPV6_RECVHOPLIMIT, 1)
    else:
        udp.setsockopt(socket.IPPROTO_IP, getattr(socket, "IP_RECVTTL", 12), 1)
    udp.settimeout(1)
    seq, idle_since = 0, time.time()
    while not stop.is_set() and time.time() - idle_since < IDLE_SECONDS:
        try:
            data, ancillary, _, sender = udp.recvmsg(65535, 64)
        except socket.timeout:
            continue
        received = ntp_now()
        idle_since = time.time()
        if len(data) < 14:
            continue
        ttl = next((int.from_bytes(d[:4], "little") for _, _, d in ancillary), 255) & 0xFF
        packet = (struct.pack("!I", seq) + ntp_now() + b"\x00\x01" + b"\x00\x00" + received
                  + data[0:4] + data[4:12] + data[12:14] + b"\x00\x00" + bytes([ttl]))
        udp.sendto(packet.ljust(len(data), b"\x00"), sender)
        seq += 1
    udp.close()


def control(conn):
    stop = threading.Event()
    try:
        # Server-Greeting: unused, modes (1 = unauthenticated), challenge, salt, count, MBZ
        conn.sendall(bytes(12) + struct.pack("!I", 1) + os.urandom(32) + struct.pack("!I", 1024) + bytes(12))
        mode = struct.unpack("!I", read(conn, 164)[0:4])[0]
        accept = 0 if mode == 1 else 1
        # Server-Start: MBZ, accept, server IV, start time, MBZ
        conn.sendall(bytes(15) + bytes([accept]) + bytes(16) + ntp_now() + bytes(8))
        if accept:
            return
        while True:
            command = read(conn, 1)[0]
            if command == 5:  # Request-TW-Session
                read(conn, 111)
                local = conn.getsockname()[0]
                udp = socket.socket(conn.family, socket.SOCK_DGRAM)
                udp.bind((local, 0))
                sid = socket.inet_pton(conn.family, local)[-4:] + ntp_now() + os.urandom(4)
                conn.sendall(bytes(2) + struct.pack("!H", udp.getsockname()[1]) + sid + bytes(28))
            elif command == 2:  # Start-Sessions
                read(conn, 31)
                threading.Thread(target=reflect, args=(udp, stop), daemon=True).start()
                conn.sendall(bytes(32))  # Start-Ack, accept 0
            elif command == 3:  # Stop-Sessions
                read(conn, 31)
                return
            else:
                return
    except (EOFError, OSError):
        pass
    finally:
        stop.set()
        conn.close()


def listen(family, address):
    server = socket.socket(family, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    if family == socket.AF_INET6:
        server.setsockopt(socket.IPPROTO_IPV6, socket.IPV6_V6ONLY, 1)
    server.bind((address, PORT))
    server.listen(16)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=control, args=(conn,), daemon=True).start()


if __name__ == "__main__":
    threading.Thread(target=listen, args=(socket.AF_INET6, "::1"), daemon=True).start()
    listen(socket.AF_INET, "127.0.0.1")
