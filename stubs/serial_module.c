/* Stand-in for the radio module on a USB-serial adapter (hardware these machines lack): makes a
   pty, links it at the path given (such as /dev/ttyUSB9) and answers what arrives with module.c.
   Mono opens the pty only with libMPSSE.so preloaded (see mpsse.c). */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <termios.h>
#include <unistd.h>
#include "module.h"

static const char *link_path;

static void stop(int sig)
{
    unlink(link_path);
    _exit(128 + sig);
}

int main(int argc, char **argv)
{
    if (argc != 2) {
        fprintf(stderr, "usage: %s PORT_PATH\n", argv[0]);
        return 2;
    }
    link_path = argv[1];
    int master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) {
        perror("pty");
        return 1;
    }
    const char *slave_name = ptsname(master);
    /* The slave stays open here too, so the master sees no hang-up while the program is not
       connected. */
    int slave = open(slave_name, O_RDWR | O_NOCTTY);
    struct termios raw;
    tcgetattr(slave, &raw);
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    unlink(link_path);
    if (symlink(slave_name, link_path)) {
        perror(link_path);
        return 1;
    }
    signal(SIGINT, stop);
    signal(SIGTERM, stop);
    printf("Module stand-in on %s (%s)\n", link_path, slave_name);
    fflush(stdout);

    unsigned char in[4096], out[4096];
    for (;;) {
        ssize_t n = read(master, in, sizeof in);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            break;
        module_feed(in, (size_t)n);
        size_t m;
        while ((m = module_take(out, sizeof out)) > 0)
            for (size_t done = 0; done < m;) {
                ssize_t w = write(master, out + done, m - done);
                if (w < 0)
                    break;
                done += (size_t)w;
            }
    }
    unlink(link_path);
    return 0;
}
