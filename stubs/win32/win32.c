/* Stand-in for the kernel32 and User32 calls of the shell, which Mono lacks: the shell's
 * App.config maps both dlls to the shared library the build makes of this file. */
#include <stdio.h>

void OutputDebugString(const char *text)
{
    fprintf(stderr, "%s\n", text);
}

/* No other program's window can be raised here. */
int SetForegroundWindow(void *hWnd)
{
    return 0;
}

int ShowWindowAsync(void *hWnd, int cmdShow)
{
    return 0;
}
