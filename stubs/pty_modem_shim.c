/* Stand-in for the serial adapter's modem lines: an LD_PRELOAD shim so Mono's
 * SerialPort can open a pseudo-terminal (the inverter simulator's port).
 * Every ioctl is passed through; only modem-line requests that fail with
 * ENOTTY (a pty has no modem lines) are turned into success.
 * Build: gcc -shared -fPIC -o stubs/pty_modem_shim.so stubs/pty_modem_shim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long req, ...)
{
    static ioctl_fn real;
    va_list ap;
    void *arg;
    int r;
    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    r = real(fd, req, arg);
    if (r == -1 && errno == ENOTTY) {
        switch (req) {
        case TIOCMGET:
            if (arg) *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
            errno = 0; return 0;
        case TIOCMSET: case TIOCMBIS: case TIOCMBIC: case TIOCMIWAIT:
            errno = 0; return 0;
        case TIOCGICOUNT:
            if (arg) memset(arg, 0, sizeof(struct serial_icounter_struct));
            errno = 0; return 0;
        }
    }
    return r;
}
