/* Stand-in for the myPBX client, which these machines lack: opens one window titled
   "pelvovo myPBX" through the user32 stand-in's folder, prints each string sent to it as a
   line, and removes its window when it ends (SIGTERM or Ctrl+C). */
#include <signal.h>
#include <stdio.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>

#define WINDOWS "/tmp/user32"

static char window[64];
static struct sockaddr_un inbox = { AF_UNIX };

static void end(int sig)
{
    unlink(window);
    unlink(inbox.sun_path);
    _exit(0);
}

int main(void)
{
    char text[4096];
    int n, s = socket(AF_UNIX, SOCK_DGRAM, 0);
    mkdir(WINDOWS, 0777);
    snprintf(window, sizeof window, WINDOWS "/%d", getpid());
    snprintf(inbox.sun_path, sizeof inbox.sun_path, "%s.s", window);
    signal(SIGTERM, end);
    signal(SIGINT, end);
    if (bind(s, (struct sockaddr *)&inbox, sizeof inbox) < 0) return 1;
    FILE *f = fopen(window, "w");
    fputs("pelvovo myPBX", f);
    fclose(f);
    while ((n = recv(s, text, sizeof text - 1, 0)) >= 0) {
        text[n] = 0;
        printf("%s\n", text);
        fflush(stdout);
    }
    return 0;
}
