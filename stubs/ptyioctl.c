/*
 * Stand-in for a serial line's modem control, used only by the tests (not part of the library).
 * A socat pseudo-terminal pair takes the place of the serial device, but a pty answers the
 * modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with ENOTTY, and Mono's SerialPort
 * fails to open on that. Preloaded with LD_PRELOAD, this library lets those calls succeed when
 * the real call fails with ENOTTY; TIOCMGET then reports no lines set. Every other call is passed
 * through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}
