#!/usr/bin/env python3
"""Stands in for SQL Server for CSUtilities' MSSQL_SQL_CONNECTION code (System.Data.SqlClient).

Listens on 127.0.0.1:1433 and speaks just the TDS that SqlClient uses here: PRELOGIN (answered
with no encryption), LOGIN7 and SQL batches. Each batch runs for real in a SQLite file named after
the login's database, in the data folder given on the command line; a result set goes back as
NVARCHAR columns, a statement's row count in DONE, and a statement that SQLite refuses as an
ERROR token and DONE with the error bit. The login's user and password are not checked.
Usage: tds_standin.py DATA_FOLDER
"""
import os
import socketserver
import sqlite3
import struct
import sys

TABULAR_RESULT = 0x04
DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x02, 0x10, 0x20
PACKET_SIZE = 4096


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(message):
    body = (struct.pack("<iBBH", 50000, 1, 16, len(message)) + message.encode("utf-16-le")
            + b_varchar("tds_standin") + b_varchar("") + struct.pack("<i", 1))
    return struct.pack("<BH", 0xAA, len(body)) + body


def result_set(cursor, rows):
    tokens = struct.pack("<BH", 0x81, len(cursor.description))
    for column in cursor.description:
        # UserType, nullable flag, NVARCHAR(4000) with a Latin1_General collation, name.
        tokens += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + bytes.fromhex("0904d00034") + b_varchar(column[0])
    for row in rows:
        tokens += b"\xd1"
        for value in row:
            if value is None:
                tokens += b"\xff\xff"
            else:
                text = str(value).encode("utf-16-le")
                tokens += struct.pack("<H", len(text)) + text
    return tokens + done(DONE_COUNT, len(rows))


def run_batch(database, sql):
    try:
        cursor = database.execute(sql)
        if cursor.description is not None:
            return result_set(cursor, cursor.fetchall())
        if cursor.rowcount < 0:
            return done(0)
        return done(DONE_COUNT, cursor.rowcount)
    except sqlite3.Error as err:
        return error(str(err)) + done(DONE_ERROR)


class TdsSession(socketserver.BaseRequestHandler):
    def receive(self, size):
        data = b""
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise ConnectionError("client left")
            data += part
        return data

    def read_message(self):
        payload = b""
        while True:
            header = self.receive(8)
            length = struct.unpack(">H", header[2:4])[0]
            payload += self.receive(length - 8)
            if header[1] & 0x01:
                return header[0], payload

    def send_message(self, payload):
        room = PACKET_SIZE - 8
        chunks = [payload[i:i + room] for i in range(0, len(payload), room)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            status = 0x01 if number == len(chunks) else 0x00
            header = struct.pack(">BBHHBB", TABULAR_RESULT, status, len(chunk) + 8, 0, number % 256, 0)
            self.request.sendall(header + chunk)

    def handle(self):
        database = None
        try:
            while True:
                kind, payload = self.read_message()
                if kind == 0x12:
                    # VERSION and ENCRYPTION = 0x02 (not supported): the exchange stays in clear.
                    self.send_message(bytes.fromhex("00000b0006" "0100110001" "ff") + bytes(6) + b"\x02")
                elif kind == 0x10:
                    offset, length = struct.unpack("<HH", payload[68:72])
                    name = payload[offset:offset + 2 * length].decode("utf-16-le")
                    database = sqlite3.connect(os.path.join(sys.argv[1], name + ".sqlite"),
                                               isolation_level=None, check_same_thread=False)
                    body = bytes([1]) + bytes.fromhex("74000004") + b_varchar("tds_standin") + bytes(4)
                    self.send_message(struct.pack("<BH", 0xAD, len(body)) + body + done(0))
                elif kind == 0x01:
                    headers_length = struct.unpack("<I", payload[:4])[0]
                    self.send_message(run_batch(database, payload[headers_length:].decode("utf-16-le")))
                elif kind == 0x06:
                    self.send_message(done(DONE_ATTN))
        except ConnectionError:
            pass
        finally:
            if database is not None:
                database.close()


class TdsServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    os.makedirs(sys.argv[1], exist_ok=True)
    with TdsServer(("127.0.0.1", 1433), TdsSession) as server:
        server.serve_forever()
