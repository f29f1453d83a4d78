/* Stand-in for the two user32.dll calls of the update program's main window (004, UpdateServiceWindow:
 * GetWindowLong/SetWindowLong on GWL_STYLE, to set and clear WS_DISABLED while the modal check dialog is up).
 * Mono's WinForms windows are not Win32 windows, so the styles are only kept here per window and index:
 * SetWindowLong stores the value and answers the previous one, GetWindowLong answers the stored value (0 at first). */
#include <stdint.h>

#define SLOTS 64

static struct { intptr_t hwnd; int index; int value; } slots[SLOTS];
static int used;

static int find(intptr_t hwnd, int index, int create)
{
    for (int i = 0; i < used; i++)
        if (slots[i].hwnd == hwnd && slots[i].index == index)
            return i;
    if (!create)
        return -1;
    int i = used < SLOTS ? used++ : (int)(hwnd % SLOTS);
    slots[i].hwnd = hwnd;
    slots[i].index = index;
    slots[i].value = 0;
    return i;
}

int GetWindowLong(intptr_t hwnd, int index)
{
    int i = find(hwnd, index, 0);
    return i < 0 ? 0 : slots[i].value;
}

int SetWindowLong(intptr_t hwnd, int index, int value)
{
    int i = find(hwnd, index, 1);
    int previous = slots[i].value;
    slots[i].value = value;
    return previous;
}
