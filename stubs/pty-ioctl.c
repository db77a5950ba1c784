/* Stand-in for a real serial line's modem-control lines, for the adapter's stand-in (stubs/adapter.sh).
 * Mono's SerialPort.Open sets the modem lines with TIOCMBIS/TIOCMBIC, which a pseudo-terminal refuses
 * with ENOTTY. Preloaded, this ioctl answers success for the four modem-line requests when the real
 * call fails with ENOTTY (TIOCMGET then reads no line set) and passes everything else through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
