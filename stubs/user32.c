/* Stand-in for Windows' user32, which these machines lack: libuser32.so, loaded by Mono for
   user32.dll. A window is a file in /tmp/user32 named by its handle, which is its owner's
   process id, and holding its title; windows are listed by handle. A WM_COPYDATA message goes
   to the datagram socket <handle>.s that the window's owner reads. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define WINDOWS "/tmp/user32"

struct copydata { intptr_t dwData; int cbData; char *lpData; };

int GetWindowText(intptr_t hwnd, char *text, int max)
{
    char path[64];
    snprintf(path, sizeof path, WINDOWS "/%ld", (long)hwnd);
    FILE *f = fopen(path, "r");
    if (!f || max < 1) return 0;
    int n = fread(text, 1, max - 1, f);
    text[n] = 0;
    fclose(f);
    return n;
}

int GetWindowTextLength(intptr_t hwnd)
{
    char title[1024];
    return GetWindowText(hwnd, title, sizeof title);
}

int GetWindowThreadProcessId(intptr_t hwnd, int *processId)
{
    *processId = hwnd;
    return hwnd;
}

static int byHandle(const struct dirent **a, const struct dirent **b)
{
    return atoi((*a)->d_name) - atoi((*b)->d_name);
}

int EnumWindows(int (*callback)(int, int), intptr_t lParam)
{
    struct dirent **e;
    int n = scandir(WINDOWS, &e, NULL, byHandle), go = 1;
    for (int i = 0; i < n; i++) {
        if (go && !strchr(e[i]->d_name, '.')) go = callback(atoi(e[i]->d_name), lParam);
        free(e[i]);
    }
    if (n >= 0) free(e);
    return 1;
}

/* Only WM_COPYDATA is sent; the owner is never waited for, so a gone owner can't hang it. */
intptr_t SendMessage(intptr_t hwnd, unsigned msg, intptr_t wParam, struct copydata *data)
{
    struct sockaddr_un to = { AF_UNIX };
    snprintf(to.sun_path, sizeof to.sun_path, WINDOWS "/%ld.s", (long)hwnd);
    int s = socket(AF_UNIX, SOCK_DGRAM, 0);
    int sent = msg == 0x4A && sendto(s, data->lpData, data->cbData, MSG_DONTWAIT, (struct sockaddr *)&to, sizeof to) >= 0;
    close(s);
    return sent;
}
