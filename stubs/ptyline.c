/* Stand-in for the modem lines of a serial port, for a pseudo-terminal that has none.
 * Mono's SerialPort.Open sets RTS and DTR, which a pty refuses ("Inappropriate ioctl for
 * device"). Loaded with LD_PRELOAD, this ioctl passes every call on and reports success for the
 * modem-line requests that the pty refuses; TIOCMGET then reports no lines.
 * Built by stubs/run: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
