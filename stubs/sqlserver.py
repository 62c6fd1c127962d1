"""Stands in for Microsoft SQL Server, which can't be had here: speaks enough TDS for
System.Data.SqlClient and hands the SQL to one in-memory SQLite database.
Usage: python3 stubs/sqlserver.py [port]   (listens on 127.0.0.1, port 1433 by default)"""
import re, socket, sqlite3, struct, sys, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
db.executescript("""ATTACH ':memory:' AS INFORMATION_SCHEMA;
CREATE VIEW INFORMATION_SCHEMA.TABLES AS SELECT name AS TABLE_NAME,
 upper(replace(type, 'table', 'base table')) AS TABLE_TYPE FROM pragma_table_list
 WHERE schema = 'main' AND type IN ('table', 'view') AND name NOT LIKE 'sqlite%';
CREATE VIEW INFORMATION_SCHEMA.COLUMNS AS SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME,
 lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) AS DATA_TYPE, c.cid + 1 AS ORDINAL_POSITION
 FROM pragma_table_list t, pragma_table_info(t.name, 'main') c WHERE t.schema = 'main';""")
lock = threading.Lock()
procs = {}
PROC = re.compile(r'\s*CREATE\s+PROC(?:EDURE)?\s+(\S+).*?\bAS\s(.*)', re.I | re.S)
COLLATION = b'\x09\x04\xd0\x00\x34'


def b_varchar(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def done(token, status, count):
    return struct.pack('<BHHQ', token, status, 0, count)


def token(kind, body):
    return bytes([kind]) + struct.pack('<H', len(body)) + body


PRELOGIN = b'\x00\x00\x10\x00\x06\x01\x00\x16\x00\x01\x04\x00\x17\x00\x01\xff\x10\x00\x00\x00\x00\x00\x02\x00'
LOGIN = (token(0xE3, b'\x07\x05' + COLLATION + b'\x00')
         + token(0xAD, b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver stand-in') + b'\x01\x00\x00\x00')
         + done(0xFD, 0, 0))


def column(values):
    """TYPE_INFO and value encoder for a result column, typed as SQL Server would type it."""
    values = [v for v in values if v is not None]
    if values and all(type(v) is int for v in values):
        size = 4 if all(-2**31 <= v < 2**31 for v in values) else 8
        return b'\x26' + bytes([size]), lambda v: bytes([size]) + v.to_bytes(size, 'little', signed=True)
    if values and all(type(v) in (int, float) for v in values):
        return b'\x6d\x08', lambda v: b'\x08' + struct.pack('<d', v)
    def plp(v):
        data = str(v).encode('utf-16le')
        return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + bytes(4)
    return b'\xe7\xff\xff' + COLLATION, plp


def error(message, final):
    body = struct.pack('<IBBH', 50000, 1, 16, len(message)) + message.encode('utf-16le')
    return token(0xAA, body + b_varchar('sqlserver') + b_varchar('') + bytes(4)) + done(final, 2, 0)


def run(sql, params, final):
    """Runs one statement; returns its tokens, closed by a DONE of the given kind."""
    try:
        with lock:
            proc = PROC.match(sql)
            if proc:
                procs[proc[1].lower()] = proc[2]
                return done(final, 0, 0)
            cursor = db.execute(sql, params)
            rows = cursor.fetchall()
    except sqlite3.Error as e:
        return error(str(e), final)
    if cursor.description is None:
        return done(final, 0x10, cursor.rowcount) if cursor.rowcount >= 0 else done(final, 0, 0)
    columns = [column([row[i] for row in rows]) for i in range(len(cursor.description))]
    out = b'\x81' + struct.pack('<H', len(columns))
    for (type_info, _), desc in zip(columns, cursor.description):
        out += struct.pack('<IH', 0, 1) + type_info + b_varchar(desc[0])
    for row in rows:
        out += b'\xd1' + b''.join(
            (b'\xff' * 8 if type_info[0] == 0xE7 else b'\x00') if v is None else encode(v)
            for (type_info, encode), v in zip(columns, row))
    return out + done(final, 0x10, len(rows))


def rpc(data, pos):
    """Runs an RPC: sp_executesql (proc id 10) or a procedure that CREATE PROCEDURE kept."""
    length, = struct.unpack_from('<H', data, pos)
    name = None if length == 0xFFFF else data[pos + 2:pos + 2 + 2 * length].decode('utf-16le')
    pos += 4 + (2 if name is None else 2 * length)
    params = []
    while pos < len(data):
        key = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16le').lstrip('@')
        pos += 2 + 2 * data[pos]
        kind = data[pos]
        if kind == 0xE7:
            size, = struct.unpack_from('<H', data, pos + 1)
            pos += 8
            if size == 0xFFFF:
                total, = struct.unpack_from('<Q', data, pos)
                pos, value = pos + 8, None if total == 2**64 - 1 else b''
                chunk = value is not None
                while chunk:
                    chunk, = struct.unpack_from('<I', data, pos)
                    value, pos = value + data[pos + 4:pos + 4 + chunk], pos + 4 + chunk
            else:
                size, = struct.unpack_from('<H', data, pos)
                value = None if size == 0xFFFF else data[pos + 2:pos + 2 + size]
                pos += 2 + (0 if value is None else size)
            value = None if value is None else value.decode('utf-16le')
        else:
            size = data[pos + 2]
            raw, pos = data[pos + 3:pos + 3 + size], pos + 3 + size
            value = None if not size else struct.unpack('<d', raw)[0] if kind == 0x6D else \
                int.from_bytes(raw, 'little', signed=size > 1)
        params.append((key, value))
    if name is None:
        sql, params = params[0][1], params[2:]
    elif name.lower() in procs:
        sql = procs[name.lower()]
    else:
        return error("Could not find stored procedure '%s'." % name, 0xFF) + done(0xFE, 0, 0)
    return run(sql, dict(params), 0xFF) + done(0xFE, 0, 0)


def serve(conn):
    with conn:
        try:
            while True:
                data = b''
                while True:
                    header = conn.recv(8, socket.MSG_WAITALL)
                    kind, status, length = struct.unpack('>BBH4x', header)
                    data += conn.recv(length - 8, socket.MSG_WAITALL) if length > 8 else b''
                    if status & 1:
                        break
                if kind == 0x12:
                    reply = PRELOGIN
                elif kind == 0x10:
                    reply = LOGIN
                else:
                    skip, = struct.unpack_from('<I', data)
                    reply = rpc(data, skip) if kind == 3 else run(data[skip:].decode('utf-16le'), {}, 0xFD)
                for i in range(0, len(reply), 4088):
                    last = i + 4088 >= len(reply)
                    conn.sendall(struct.pack('>BBHHBB', 4, last, len(reply[i:i + 4088]) + 8, 0, 1, 0) + reply[i:i + 4088])
        except (struct.error, OSError):
            pass


server = socket.create_server(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 1433))
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
