/*
 * Stand-in for Windows' user32.dll, which does not exist under Mono on Linux.
 * It holds only the two functions that IRC.Win32 imports. There is no Win32
 * window manager behind Mono's controls to send a message to, so SendMessage
 * handles no message and GetScrollPos reports the top position; the program
 * scrolls its message boxes itself when it prints a line.
 */
#include <stdint.h>

int SendMessage(intptr_t hWnd, int Msg, int wParam, int lParam)
{
    return 0;
}

int GetScrollPos(intptr_t hWnd, int nBar)
{
    return 0;
}
