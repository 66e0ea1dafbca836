/*
 * Stand-in for the two user32.dll calls the details panel makes, which Mono on Linux lacks
 * (see the README). The build compiles it to libuser32.dll.so beside Rapr.dll, where Mono
 * looks first for user32.dll. There is no rich edit control behind it: paragraph spacing is
 * accepted and not drawn, and there is no caret to hide.
 */
#include <stdint.h>

#define EM_SETPARAFORMAT 0x447
#define PARAFORMAT2_SIZE 188

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, const uint32_t *paraformat)
{
    (void)hwnd;
    (void)wparam;
    /* Like the control: nonzero when the format is accepted, zero for anything else. */
    return msg == EM_SETPARAFORMAT && paraformat != 0 && paraformat[0] == PARAFORMAT2_SIZE;
}

int HideCaret(void *hwnd)
{
    (void)hwnd;
    return 1;
}
