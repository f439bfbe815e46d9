#!/usr/bin/env python3
"""Stand-in for the SQL Server that holds the service database: plain TDS 7.4 on a loopback port
(login without encryption, SQL batches, RPC with sp_executesql and named procedures), the
statements run on an in-memory sqlite3 database. usp_DoImport is done here in Python: a WorkOrder
row per staged work-order number (none twice), an Inspection row when the staged model has a
template in ModelTemplate, a Results_Pelleno row per order, and the staged rows moved into
Imported_Pelleno. Usage: tds_server.py PORT_FILE (the chosen port is written there)."""
import re
import socketserver
import sqlite3
import struct
import sys
import threading

COLUMNS = ('Address Address2 City State ZipCode CustomerName CustomerNumber DBSWorkOrderNumber SegmentNumber '
           'EquipmentNumber Make Model SerialNumber MeterReading Year PartNumber PartNumberDescription Quantity '
           'CodeAndDescription CodeAndDescriptionOriginal SpecialInstructions ContractTypeCode DateActualStart '
           'ScheduledStartDate LastServiceDate FamilyCode FamilyDescription JobSiteContactName JobSiteContactPhone '
           'PriorityCode ReferenceDocNumber ServiceTech TechName Store StoreDescription InspectionType').split()
SCHEMA = f"""
CREATE TABLE InspectionType (ID INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE Equipment (ID INTEGER PRIMARY KEY, SerialNumber TEXT, Make TEXT, Model TEXT);
CREATE TABLE ModelTemplate (Model TEXT PRIMARY KEY, TemplateID INTEGER);
CREATE TABLE WorkOrder (ID INTEGER PRIMARY KEY, Number TEXT, Segment TEXT, CustomerNumber TEXT,
    EquipmentID INTEGER, SerialNumber TEXT, Model TEXT, InspectionType TEXT, ScheduledStartDate TEXT);
CREATE TABLE Inspection (ID INTEGER PRIMARY KEY, WorkOrderID INTEGER, TemplateID INTEGER);
CREATE TABLE Results_Pelleno (WorkOrderNumber TEXT, Result TEXT);
CREATE TABLE Import_Pelleno ({', '.join(c + ' TEXT' for c in COLUMNS)});
CREATE TABLE Imported_Pelleno ({', '.join(c + ' TEXT' for c in COLUMNS)});
INSERT INTO InspectionType (ID, Name) VALUES (1, 'PM'), (2, 'DPM'), (3, 'REPAIR');
INSERT INTO Equipment (ID, SerialNumber, Make, Model) VALUES (7, 'KNOWN-SERIAL-1', 'HARVEX', 'PX100');
INSERT INTO ModelTemplate (Model, TemplateID) VALUES ('PX100', 11);
"""
COLLATION = bytes.fromhex('0904d00034')
db = sqlite3.connect(':memory:', check_same_thread=False)
db.executescript(SCHEMA)
lock = threading.Lock()


class SqlError(Exception):
    pass


def do_import(cur):
    """usp_DoImport: makes the orders and inspections from the staged rows; returns its status."""
    rows = cur.execute('SELECT DBSWorkOrderNumber, SegmentNumber, CustomerNumber, SerialNumber, Model, InspectionType,'
                       ' ScheduledStartDate FROM Import_Pelleno ORDER BY rowid').fetchall()
    for number, segment, customer, serial, model, inspection_type, start in rows:
        if cur.execute('SELECT 1 FROM WorkOrder WHERE Number = ?', (number,)).fetchone():
            continue
        machine = cur.execute('SELECT ID FROM Equipment WHERE SerialNumber = ?', (serial,)).fetchone()
        cur.execute('INSERT INTO WorkOrder (Number, Segment, CustomerNumber, EquipmentID, SerialNumber, Model,'
                    ' InspectionType, ScheduledStartDate) VALUES (?, ?, ?, ?, ?, ?, ?, ?)',
                    (number, segment, customer, machine and machine[0], serial, model, inspection_type, start))
        order_id = cur.lastrowid
        template = cur.execute('SELECT TemplateID FROM ModelTemplate WHERE Model = ?', (model,)).fetchone()
        if template:
            cur.execute('INSERT INTO Inspection (WorkOrderID, TemplateID) VALUES (?, ?)', (order_id, template[0]))
        cur.execute('INSERT INTO Results_Pelleno VALUES (?, ?)', (number, 'Imported' if template else 'No template'))
    cur.execute('INSERT INTO Imported_Pelleno SELECT * FROM Import_Pelleno')
    cur.execute('DELETE FROM Import_Pelleno')
    return 0


PROCEDURES = {'usp_doimport': do_import}


# ---- encoding of replies ----
def us_varchar(text, size=2):
    data = text.encode('utf-16-le')
    return (struct.pack('<H', len(text)) if size == 2 else bytes([len(text)])) + data


def done(token, status, count=0):
    return struct.pack('<BHHQ', token, status, 0, count)


def error(message):
    body = struct.pack('<iBB', 50000, 1, 16) + us_varchar(message) + us_varchar('standin', 1) + us_varchar('', 1) + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


def result_set(description, rows):
    """COLMETADATA and ROW tokens; a column whose values are all whole numbers (or NULL) goes as INT."""
    ints = [all(r[i] is None or isinstance(r[i], int) for r in rows) for i in range(len(description))]
    out = b'\x81' + struct.pack('<H', len(description))
    for (name, *_), is_int in zip(description, ints):
        name = name if re.fullmatch(r'\w+', name) else ''
        type_info = b'\x26\x04' if is_int else b'\xe7' + struct.pack('<H', 8000) + COLLATION
        out += struct.pack('<IH', 0, 1) + type_info + us_varchar(name, 1)
    for row in rows:
        out += b'\xd1'
        for value, is_int in zip(row, ints):
            if value is None:
                out += b'\x00' if is_int else b'\xff\xff'
            elif is_int:
                out += b'\x04' + struct.pack('<i', value)
            else:
                data = str(value).encode('utf-16-le')
                out += struct.pack('<H', len(data)) + data
    return out


def run_statement(cur, sql, params):
    """Runs one statement; returns (tokens of its result set, row count)."""
    sql = re.sub(r'^\s*delete\s+(?!from\b)', 'DELETE FROM ', sql, flags=re.I)
    try:
        cur.execute(sql, params)
    except sqlite3.Error as e:
        raise SqlError(str(e))
    if cur.description:
        rows = cur.fetchall()
        return result_set(cur.description, rows), len(rows)
    return b'', cur.rowcount


# ---- decoding of requests ----
def read_value(data, pos):
    """Reads TYPE_INFO and the value of one RPC parameter; returns (value, new position)."""
    kind = data[pos]
    pos += 1
    if kind == 0x26:  # INTN
        length = data[pos + 1]
        pos += 2
        value = int.from_bytes(data[pos:pos + length], 'little', signed=True) if length else None
        return value, pos + length
    if kind == 0xe7:  # NVARCHAR
        max_length = struct.unpack_from('<H', data, pos)[0]
        pos += 2 + 5
        if max_length == 0xffff:  # nvarchar(max): PLP chunks
            total = struct.unpack_from('<Q', data, pos)[0]
            pos += 8
            if total == 0xffffffffffffffff:
                return None, pos
            chunks = b''
            while True:
                size = struct.unpack_from('<I', data, pos)[0]
                pos += 4
                if size == 0:
                    return chunks.decode('utf-16-le'), pos
                chunks += data[pos:pos + size]
                pos += size
        length = struct.unpack_from('<H', data, pos)[0]
        pos += 2
        if length == 0xffff:
            return None, pos
        return data[pos:pos + length].decode('utf-16-le'), pos + length
    if kind == 0x63:  # NTEXT
        pos += 4 + 5
        length = struct.unpack_from('<i', data, pos)[0]
        pos += 4
        if length < 0:
            return None, pos
        return data[pos:pos + length].decode('utf-16-le'), pos + length
    raise SqlError(f'parameter type 0x{kind:02x} is not supported')


def parse_rpc(data):
    pos = struct.unpack_from('<I', data, 0)[0]
    name_length = struct.unpack_from('<H', data, pos)[0]
    pos += 2
    if name_length == 0xffff:
        name = {10: 'sp_executesql'}.get(struct.unpack_from('<H', data, pos)[0], '?')
        pos += 2
    else:
        name = data[pos:pos + 2 * name_length].decode('utf-16-le')
        pos += 2 * name_length
    pos += 2
    params = []
    while pos < len(data):
        length = data[pos]
        param_name = data[pos + 1:pos + 1 + 2 * length].decode('utf-16-le')
        pos += 1 + 2 * length + 1
        value, pos = read_value(data, pos)
        params.append((param_name, value))
    return name, params


def handle_rpc(data):
    cur = db.cursor()
    name, params = parse_rpc(data)
    if name.lower() == 'sp_executesql':
        values = {n.lstrip('@'): v for n, v in params[2:]}
        tokens, count = run_statement(cur, params[0][1], values)
        status = 0
    elif name.split('.')[-1].lower() in PROCEDURES:
        tokens, count = b'', 0
        status = PROCEDURES[name.split('.')[-1].lower()](cur)
    else:
        raise SqlError(f"Could not find stored procedure '{name}'.")
    db.commit()
    return tokens + done(0xff, 0x11, count) + b'\x79' + struct.pack('<i', status) + done(0xfe, 0)


def handle_batch(data):
    cur = db.cursor()
    text = data[struct.unpack_from('<I', data, 0)[0]:].decode('utf-16-le')
    statements = [s for s in text.split(';') if s.strip()]
    out = b''
    for i, sql in enumerate(statements):
        tokens, count = run_statement(cur, sql, {})
        out += tokens + done(0xfd, 0x10 | (0x01 if i < len(statements) - 1 else 0), max(count, 0))
    db.commit()
    return out or done(0xfd, 0)


def prelogin_reply():
    options = [(0x00, b'\x10\x00\x00\x00\x00\x00'), (0x01, b'\x02'), (0x02, b'\x00'), (0x04, b'\x00')]
    offset = 5 * len(options) + 1
    head, body = b'', b''
    for token, value in options:
        head += struct.pack('>BHH', token, offset + len(body), len(value))
        body += value
    return head + b'\xff' + body


def login_reply():
    ack = struct.pack('<B', 1) + bytes.fromhex('74000004') + us_varchar('standin', 1) + bytes([16, 0, 0, 0])
    env = b'\x07' + bytes([len(COLLATION)]) + COLLATION + b'\x00'
    return (b'\xad' + struct.pack('<H', len(ack)) + ack + b'\xe3' + struct.pack('<H', len(env)) + env
            + done(0xfd, 0))


class Handler(socketserver.BaseRequestHandler):
    packet_size = 4096

    def read_message(self):
        kind, data = None, b''
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, data):
        size = self.packet_size - 8
        chunks = [data[i:i + size] for i in range(0, len(data), size)] or [b'']
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 0x01 if last else 0x00, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)

    def handle(self):
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                self.send(prelogin_reply())
            elif kind == 0x10:
                self.packet_size = struct.unpack_from('<I', data, 8)[0] or 4096
                self.send(login_reply())
            elif kind == 0x06:
                self.send(done(0xfd, 0x20))
            else:
                with lock:
                    try:
                        reply = handle_rpc(data) if kind == 0x03 else handle_batch(data)
                    except (SqlError, struct.error, UnicodeDecodeError) as e:
                        db.rollback()
                        reply = error(str(e)) + done(0xfd, 0x02)
                self.send(reply)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == '__main__':
    server = Server(('127.0.0.1', 0), Handler)
    with open(sys.argv[1], 'w') as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()
