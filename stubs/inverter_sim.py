#!/usr/bin/env python3
"""Stand-in for the inverter device (and its Bluetooth dongle) on a serial port.

Opens a pseudo-terminal, links it as e.g. /dev/ttyUSB90 and answers the G4
framed protocol, the boot loaders, Modbus RTU (incl. function 66 BIN update)
and, with --ble, the HCI-like dongle protocol.  Every reply is computed from
the request and the values given on the command line.  Standard library only.
"""
import argparse, json, os, select, signal, sys, termios, time, tty, zlib

FMT_W = {'UINT8': 1, 'INT8': 1, 'UINT16': 2, 'INT16': 2, 'VERSION': 3, 'TIME': 3,
         'UINT32': 4, 'INT32': 4, 'DATE': 4, 'UINT64': 8, 'STRING': 0}
TABLE = """INVERTER_SN_INDEX 0 9 STRING; MATERIAL_GROUP_INDEX 0 11 STRING; DATE_INDEX 0 32 DATE;
TIME_INDEX 0 33 TIME; SYS_HW_VERS_INDEX 0 54 UINT8; WRITE_ALL_CONFIG_INDEX 1 0 UINT8;
PUBLIC_MSG1_INDEX 19 1 UINT32; PUBLIC_MSG2_INDEX 19 2 UINT32; PUBLIC_MSG3_INDEX 19 3 UINT32;
PUBLIC_MSG4_INDEX 19 4 UINT32; OPER_MODE_INDEX 16 109 UINT16; MON_START_INDEX 3 1 INT16;
TEMP_FILTER_BOARD_NTC2_INDEX 3 2 INT16; TEMP_HEATSINK_NTC1_INDEX 3 3 INT16;
TEMP_HEATSINK_NTC2_INDEX 3 4 INT16; TEMP_SYS_BOARD_NTC_INDEX 3 10 INT16;
DC_PV1_VOLT_INDEX 28 1 UINT16; DC_PV1_CURR_INDEX 28 2 UINT16; DC_PV2_VOLT_INDEX 36 1 UINT16;
DC_PV2_CURR_INDEX 36 2 UINT16; DC_PV3_VOLT_INDEX 44 1 UINT16; DC_PV3_CURR_INDEX 44 2 UINT16;
DC_PV4_VOLT_INDEX 48 1 UINT16; DC_PV4_CURR_INDEX 48 2 UINT16; DC_BUS_VOLT_INDEX 111 31 UINT16;
DC_RISO_INDEX 117 5 INT32; AC_VOLT_INDEX 51 1 UINT16; AC_FREQ_INDEX 51 2 UINT16;
AC_CURR_INDEX 51 3 UINT16; AC_POWER_INDEX 51 4 UINT16; AC_REPOWER_INDEX 51 5 INT16;
AC_PF_INDEX 51 6 INT16; AC_ENERGY_INDEX 51 12 UINT32; COUNTRY_CODE_INDEX 20 7 UINT8;
COUNTRY_CODE_CMD_INDEX 80 10 UINT8; CMD_ACCESS_LEVEL 100 67 UINT8; CMD_INSTALL_PIN 100 125 UINT16;
CMD_PRODUCTION_KEY 20 4 UINT32; CMD_PRODUCTION_PIN 20 5 UINT32; DEVICE_RUN_STOP 110 1 UINT16;
OPEN_LOOP_TEST_INDEX 110 2 UINT16; INVERTER_TYPE_INDEX 110 3 UINT16;
DC_PV1_CURR_REF_INDEX 110 13 UINT16; DC_PV2_CURR_REF_INDEX 110 14 UINT16;
DC_PV3_CURR_REF_INDEX 110 15 UINT16; DC_PV4_CURR_REF_INDEX 110 100 UINT16;
AC_VOLTAGE_REF_INDEX 110 29 UINT16; POWER_ERR_LAST_INDEX 113 2 UINT32; SYS_VERS_INDEX 120 5 VERSION;
POWER_ERR_STATUS_INDEX 121 2 UINT32; SAFETY_ERR_STATUS_INDEX 121 3 UINT32; POW_VERS_INDEX 121 5 VERSION;
SAF_VERS_INDEX 123 5 VERSION; SN_ALT 110 6 STRING; MATERIAL_GROUP_ALT 110 7 STRING;
ENERGY_READ 25 1 UINT64"""
CMDS = {}                                   # name -> (cmd, sub, fmt)
for item in TABLE.split(';'):
    n, c, s, f = item.split()
    CMDS[n] = (int(c), int(s), f)
BY_KEY = {(c, s): n for n, (c, s, f) in CMDS.items()}
READ_ONLY = {'ENERGY_READ'}
BOOT = {120: 'SYS', 121: 'DC', 122: 'AC', 123: 'ENS', 124: 'AFCI', 125: 'ATS', 129: 'IMAGE'}
INSTALL_PIN = 6532


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def with_crc(data):
    c = crc16(data)
    return bytes(data) + bytes((c & 0xFF, c >> 8))


def hexs(b):
    return ' '.join('%02X' % x for x in b)


class Sim:
    def __init__(self, a):
        self.a, self.id, self.silent, self.dirty, self.last_save = a, a.id, False, False, 0.0
        self.values = {n: ('' if f == 'STRING' else 0) for n, (c, s, f) in CMDS.items()}
        self.values['ENERGY_READ'] = 123456789
        given = {}
        if a.values:
            with open(a.values) as fh:
                given.update(json.load(fh))
        for kv in a.set:
            k, v = kv.split('=', 1)
            given[k] = v
        for k, v in given.items():
            if k not in CMDS:
                print('warning: unknown command %s ignored' % k, file=sys.stderr)
                continue
            self.values[k] = str(v) if CMDS[k][2] == 'STRING' else (v if isinstance(v, int) else int(str(v), 0))
        for alt, base in (('SN_ALT', 'INVERTER_SN_INDEX'), ('MATERIAL_GROUP_ALT', 'MATERIAL_GROUP_INDEX')):
            if alt not in given:
                self.values[alt] = self.values[base]
        self.level = int(self.values['CMD_ACCESS_LEVEL'])
        self.rejects = set(a.reject)
        self.sig = {m: n.ljust(12).encode() for m, n in BOOT.items()}
        for kv in a.signature:
            m, h = kv.split('=', 1)
            sig = bytes.fromhex(h)
            if len(sig) != 12:
                sys.exit('--signature needs 24 hex digits')
            self.sig[int(m, 0)] = sig
        self.boot = {m: {'records': [], 'boot_flag': False, 'erased': False, 'done': False} for m in BOOT}
        self.regs = {a_: 0 for a_ in range(40000, 40069)}
        self.regs.update({40000: 0x5375, 40001: 0x6E53, 40002: 1, 40003: 66})
        self.regs.update({a_: 1000 + a_ for a_ in range(1, 51)})
        if a.registers:
            with open(a.registers) as fh:
                self.regs.update({int(k): int(v) & 0xFFFF for k, v in json.load(fh).items()})
        for kv in a.reg:
            k, v = kv.split('=', 1)
            self.regs[int(k, 0)] = int(v, 0) & 0xFFFF
        self.bin = {'length': 0, 'crc_ok': False, 'done': False}
        self.image, self.bin_status = None, a.bin_status
        self.devices = []
        for d in a.device:
            name, addr, serial = d.split(',', 2)
            ad = bytes([1 + len(name), 0x09]) + name.encode() + bytes([1 + len(serial), 0xFF]) + serial.encode()
            if len(ad) > 29:
                sys.exit('device %s: name+serial too long for one advertising report' % name)
            addr = bytes.fromhex(addr)
            if len(addr) != 6:
                sys.exit('device address needs 12 hex digits')
            self.devices.append((addr, ad.ljust(26 if len(ad) <= 26 else 29, b'\0')))
        self.events, self.seq, self.last_send, self.term_time = [], 0, 0.0, 0.0
        self.gatt = bytearray()
        self.handle = 0x0801

    # ---------------------------------------------------------------- state
    def changed(self, now=True):
        self.dirty = True
        if now:
            self.save()

    def save(self):
        self.dirty, self.last_save = False, time.time()
        if not self.a.state:
            return
        self.values['CMD_ACCESS_LEVEL'] = self.level
        st = {'values': self.values, 'access_level': self.level,
              'boot': {str(m): b for m, b in self.boot.items()},
              'bin': dict(self.bin, received=len(self.image) if self.image is not None else 0),
              'registers': {str(k): v for k, v in sorted(self.regs.items())}}
        tmp = self.a.state + '.tmp'
        with open(tmp, 'w') as fh:
            json.dump(st, fh, indent=1)
        os.replace(tmp, self.a.state)

    # ---------------------------------------------------------------- G4
    def ack(self, cmd, sub, data=b''):
        return with_crc(bytes([2, 6, self.id, len(data) + 2, cmd, sub]) + data) + b'\x03'

    def nak(self, cmd, sub):
        return with_crc(bytes([2, 0x15, self.id, 2, cmd, sub])) + b'\x03'

    def g4(self, fr):
        """fr: one complete G4 request frame. Returns the reply or None."""
        if fr[2] != self.id:
            return None
        cmd, sub, data = fr[4], fr[5], fr[6:-3]
        if crc16(fr[:-1]) != 0:
            return self.nak(cmd, sub)
        if cmd in BOOT and (sub & 0x7F) in (4, 6, 7, 8, 0x0A, 0x0B):
            return self.boot_cmd(cmd, sub, data)
        name = BY_KEY.get((cmd, sub & 0x7F))
        if name is None or name in self.a.unknown:
            return self.nak(cmd, sub)
        fmt = CMDS[name][2]
        if sub < 0x80:                                   # read
            v = self.level if name == 'CMD_ACCESS_LEVEL' else self.values[name]
            if fmt == 'STRING':
                out = str(v).encode('latin-1', 'replace')
            else:
                w = FMT_W[fmt]
                out = (int(v) & ((1 << 8 * w) - 1)).to_bytes(w, 'big')
            return self.ack(cmd, sub, out)
        # write
        if name in self.rejects or name in READ_ONLY or name in ('CMD_ACCESS_LEVEL', 'CMD_PRODUCTION_PIN'):
            return self.nak(cmd, sub)
        if fmt == 'STRING':
            v = data.decode('latin-1')
        else:
            if not data:
                return self.nak(cmd, sub)
            v = int.from_bytes(data, 'big', signed=fmt.startswith('INT'))
        if name == 'CMD_INSTALL_PIN':
            if v != INSTALL_PIN:
                return self.nak(cmd, sub)
            self.level = 1
        self.values[name] = v
        self.changed()
        return self.ack(cmd, sub)

    def boot_cmd(self, cmd, sub, data):
        b, sig = self.boot[cmd], self.sig[cmd]
        d0 = data[0] if data else None
        if sub in (6, 7, 8):
            return self.ack(cmd, sub, sig[(sub - 6) * 4:(sub - 5) * 4])
        if sub == 0x04:
            return self.ack(cmd, sub, bytes([0xDB if b['boot_flag'] else 0]))
        if sub == 0x0A:
            return self.ack(cmd, sub, b'\x00')
        if sub == 0x84 and d0 == 0xDB:
            if not b['boot_flag']:
                b['erased'] = False
            b['boot_flag'], b['done'] = True, False
            self.changed()
            return self.ack(cmd, sub, b'\xDB')
        if sub == 0x84 and d0 == 0x00:
            b['boot_flag'], b['done'] = False, True
            self.changed()
            return self.ack(cmd, sub, b'\x00')
        if sub == 0x8A and d0 == 0xEF and b['boot_flag']:
            b['records'], b['erased'] = [], True
            self.changed()
            return self.ack(cmd, sub, b'\xEF')
        if sub == 0x8B and b['boot_flag'] and b['erased'] and data \
                and len(data) == data[0] + 5 and sum(data) & 0xFF == 0:
            b['records'].append([(data[1] << 8) | data[2], data[3], data[4:-1].hex().upper()])
            self.changed(now=False)
            return self.ack(cmd, sub)
        return self.nak(cmd, sub)

    # ---------------------------------------------------------------- Modbus
    def modbus(self, fr):
        fn = fr[1]
        ex = lambda code: with_crc(bytes([self.id, fn | 0x80, code]))
        if fn == 3:
            addr, cnt = int.from_bytes(fr[2:4], 'big'), int.from_bytes(fr[4:6], 'big')
            if not 1 <= cnt <= 125:
                return ex(3)
            if any(r not in self.regs for r in range(addr, addr + cnt)):
                return ex(2)
            return with_crc(bytes([self.id, 3, 2 * cnt]) +
                            b''.join(self.regs[r].to_bytes(2, 'big') for r in range(addr, addr + cnt)))
        if fn == 6:
            addr = int.from_bytes(fr[2:4], 'big')
            if addr not in self.regs:
                return ex(2)
            self.regs[addr] = int.from_bytes(fr[4:6], 'big')
            self.changed()
            return with_crc(fr[:6])
        if fn == 16:
            addr, cnt, bc = int.from_bytes(fr[2:4], 'big'), int.from_bytes(fr[4:6], 'big'), fr[6]
            if cnt < 1 or bc != 2 * cnt:
                return ex(3)
            if any(r not in self.regs for r in range(addr, addr + cnt)):
                return ex(2)
            for i in range(cnt):
                self.regs[addr + i] = int.from_bytes(fr[7 + 2 * i:9 + 2 * i], 'big')
            self.changed()
            return with_crc(fr[:6])
        return self.bin_update(fr)

    def bin_update(self, fr):
        typ = fr[3]
        if fr[2] == 0x42 and typ == 0xDF:                    # end packet
            crc = int.from_bytes(fr[4:8], 'big')
            img = self.image
            ok = img is not None and len(img) == self.bin['length'] and zlib.crc32(bytes(img)) == crc
            self.bin['crc_ok'] = ok
            self.bin['done'] = ok
            status = 0 if ok else 13
            self.changed()
        elif fr[2] == 6 and not (self.image is not None and 0 < self.bin['length'] ==
                                 64 * int.from_bytes(fr[6:9], 'big')):   # update request
            # (an 11-byte frame whose 00 pnHi pnLo says packet length/64 is instead the empty
            #  block the program sends past the end of an image that is a multiple of 64)
            status = self.bin_status or 0
            if self.bin_status == 4:
                self.bin_status = None
            if status == 0:
                self.bin = {'length': int.from_bytes(fr[6:9], 'big'), 'crc_ok': False, 'done': False}
                self.image = bytearray()
                self.changed()
        else:                                                # block packet
            pn, data = int.from_bytes(fr[7:9], 'big'), fr[9:-2]
            status = 1
            if self.image is not None and len(fr) >= 11 and len(data) <= 64 and pn * 64 + len(data) <= self.bin['length']:
                if pn * 64 == len(self.image) or (self.image and pn == (len(self.image) - 1) // 64):  # next / resend
                    del self.image[pn * 64:]
                    self.image += data
                    status = 0
                    self.changed(now=False)
        return with_crc(bytes([self.id, 0x42, 2, typ, status]))

    # ---------------------------------------------------------------- framing (serial)
    def serial_in(self, buf):
        out = []
        while buf:
            if buf[0] == 2 and (len(buf) < 2 or buf[1] == 5):
                if len(buf) < 4:
                    break
                n = buf[3] + 7
                if len(buf) < n:
                    break
                if buf[3] < 2 or buf[n - 1] != 3:
                    del buf[0]
                    continue
                fr = bytes(buf[:n])
                del buf[:n]
                self.log('RX', fr)
                out.append(self.g4(fr))
            elif len(buf) >= 2 and buf[1] in (3, 6, 16, 0x42):
                if buf[1] in (3, 6):
                    n = 8
                elif len(buf) < (7 if buf[1] == 16 else 3):
                    break
                else:
                    n = buf[6] + 9 if buf[1] == 16 else buf[2] + 5
                if len(buf) < n:
                    break
                fr = bytes(buf[:n])
                if crc16(fr) != 0:
                    del buf[0]
                    continue
                del buf[:n]
                self.log('RX', fr)
                if fr[0] == self.id:
                    out.append(self.modbus(fr))
            elif len(buf) < 2:
                break
            else:
                del buf[0]
        return [r for r in out if r]

    # ---------------------------------------------------------------- dongle (HCI-like)
    def emit(self, data, delay=0.0, tag=None):
        self.seq += 1
        self.events.append((time.time() + delay, self.seq, bytes(data), tag))
        self.events.sort()

    def hci_in(self, buf):
        while buf:
            if buf[0] != 1:
                del buf[0]
                continue
            if len(buf) < 4 or len(buf) < 4 + buf[3]:
                break
            pkt = bytes(buf[:4 + buf[3]])
            del buf[:len(pkt)]
            self.log('RX', pkt)
            op = pkt[1] | pkt[2] << 8
            cc = bytes([4, 0x0E, 4, 1, pkt[1], pkt[2], 0])
            if op == 0xFD23:                                 # GATT write data
                n = pkt[8] if len(pkt) > 8 else 0
                self.gatt += pkt[9:9 + n]
                self.gatt_frames()
            elif op == 0xFC9C:                               # create connection
                addr = pkt[9:15][::-1]
                ev = bytes([4, 0x0F, 4, 0, 1, 0x9C, 0xFC])
                if any(addr == d[0] for d in self.devices):
                    ev += bytes([4, 0x3E, 0x13, 1, 0, self.handle & 0xFF, self.handle >> 8, 0, 0]) + addr[::-1] + bytes(7)
                self.emit(ev, max(0.0, self.term_time + 0.2 - time.time()))
            else:
                if op in (0xFC97, 0xFC9D):                   # (re)start / stop discovery
                    self.events = [e for e in self.events if e[3] != 'disc']
                self.emit(cc)
                if op == 0xFC9D:
                    self.term_time = time.time()
                if op == 0xFC97:
                    for i, (addr, ad) in enumerate(self.devices):
                        body = bytes([5, 4, 0, 0]) + addr[::-1] + bytes([len(ad)]) + ad + b'\xC5'
                        self.emit(bytes([4, 0xFF, len(body)]) + body, 0.1 * (i + 1), 'disc')
                    self.emit(bytes([4, 0xFF, 4, 7, 4, 2, 0]), 0.1 * (len(self.devices) + 1), 'disc')

    def gatt_frames(self):
        g = self.gatt
        while g:
            if g[0] != 2 or (len(g) > 1 and g[1] != 5):
                del g[0]
                continue
            if len(g) < 4 or len(g) < g[3] + 7:
                break
            fr = bytes(g[:g[3] + 7])
            del g[:len(fr)]
            self.log('RX(gatt)', fr)
            r = self.g4(fr)
            if r:
                n = bytes([4, 0xFF, 7 + len(r), 0x0F, 0x0C, self.handle & 0xFF, self.handle >> 8, 0x25, 0, len(r)]) + r
                step = self.a.chunk or len(n)
                for i in range(0, len(n), step):
                    self.emit(n[i:i + step])

    # ---------------------------------------------------------------- main loop
    def log(self, what, data):
        if self.a.log:
            print('%s %s' % (what, hexs(data)), file=sys.stderr, flush=True)

    def run(self, master):
        buf, last_rx = bytearray(), 0.0
        while True:
            now = time.time()
            timeout = 0.5
            if self.events:
                timeout = max(0.0, min(timeout, self.events[0][0] - now, self.last_send + 0.06 - now))
            if self.dirty:
                timeout = min(timeout, 0.05)
            try:
                r, _, _ = select.select([master], [], [], timeout)
            except InterruptedError:
                continue
            now = time.time()
            if r:
                try:
                    data = os.read(master, 4096)
                except OSError:
                    time.sleep(0.05)
                    continue
                if self.silent:
                    continue
                if now - last_rx > 0.5:
                    buf.clear()                              # stale fragment
                last_rx = now
                buf += data
                if self.a.ble:
                    self.hci_in(buf)
                else:
                    for rep in self.serial_in(buf):
                        self.log('TX', rep)
                        os.write(master, rep)
            elif self.dirty:
                self.save()
            if self.dirty and now - self.last_save > 0.25:
                self.save()
            if self.events and self.events[0][0] <= now and now - self.last_send >= 0.06:
                ev = self.events.pop(0)
                if not self.silent:
                    self.log('TX', ev[2])
                    os.write(master, ev[2])
                self.last_send = now


def main():
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument('--link', default='/dev/ttyUSB90')
    p.add_argument('--id', type=int, default=1)
    p.add_argument('--values')
    p.add_argument('--set', action='append', default=[], metavar='NAME=VALUE')
    p.add_argument('--state')
    p.add_argument('--reject', action='append', default=[])
    p.add_argument('--unknown', action='append', default=[], help='a command this device does not have (NAKed)')
    p.add_argument('--signature', action='append', default=[], metavar='MCD=24HEX')
    p.add_argument('--registers')
    p.add_argument('--reg', action='append', default=[], metavar='ADDR=VALUE')
    p.add_argument('--bin-status', type=int)
    p.add_argument('--ble', action='store_true')
    p.add_argument('--device', action='append', default=[], metavar='NAME,ADDR12HEX,SERIAL')
    p.add_argument('--chunk', type=int, help='send each notification in pieces of this many bytes')
    p.add_argument('--log', action='store_true')
    a = p.parse_args()
    sim = Sim(a)
    master, slave = os.openpty()
    tty.setraw(slave)
    attrs = termios.tcgetattr(slave)
    attrs[3] &= ~(termios.ECHO | termios.ECHONL)
    termios.tcsetattr(slave, termios.TCSANOW, attrs)
    name = os.ttyname(slave)
    if os.path.islink(a.link):
        os.unlink(a.link)
    os.symlink(name, a.link)

    def stop(*_):
        raise SystemExit(0)

    def toggle(*_):
        sim.silent = not sim.silent
        print('SILENT %s' % ('on' if sim.silent else 'off'), flush=True)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    signal.signal(signal.SIGUSR1, toggle)
    try:
        sim.save()
        print('READY %s' % a.link, flush=True)
        sim.run(master)
    finally:
        try:
            if os.readlink(a.link) == name:
                os.unlink(a.link)
        except OSError:
            pass


if __name__ == '__main__':
    main()
