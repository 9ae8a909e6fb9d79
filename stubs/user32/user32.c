/*
 * Stand-in for the two calls that Program.SetConsoleWindowVisibility makes into Windows' user32.dll,
 * for running under Mono where there is no user32. It is built to libuser32.so beside ZalroTec.exe
 * when the build is not on Windows. There are no Windows windows here: FindWindow finds none,
 * and ShowWindow has nothing to show or hide.
 */
#include <stddef.h>

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return NULL;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 0;
}
