/* Stands in for user32.dll: the window calls of SplashScreenUI, answered for the program's one (unrendered) window. */
#include <stdint.h>

#define GWL_STYLE -16
#define WS_VISIBLE 0x10000000u

static struct { uintptr_t style; } window = { WS_VISIBLE };

void *GetActiveWindow(void) { return &window; }

/* sets the style, answering the previous one (0 for another handle or index) */
static intptr_t setLong(void *hwnd, int index, uint32_t value)
{
	if (hwnd != &window || index != GWL_STYLE)
		return 0;
	uintptr_t previous = window.style;
	window.style = value;
	return (intptr_t)previous;
}

intptr_t SetWindowLongPtr(void *hwnd, int index, uint32_t value) { return setLong(hwnd, index, value); }

intptr_t SetWindowLong(void *hwnd, int index, uint32_t value) { return setLong(hwnd, index, value); }

int SetWindowPos(void *hwnd, int insertAfter, int x, int y, int cx, int cy, int flags)
{
	(void)insertAfter, (void)x, (void)y, (void)cx, (void)cy, (void)flags;
	return hwnd == &window;
}

/* shows (any command but SW_HIDE, 0) or hides the window, answering whether it was visible */
int ShowWindow(void *hwnd, int cmdShow)
{
	if (hwnd != &window)
		return 0;
	int wasVisible = (window.style & WS_VISIBLE) != 0;
	window.style = cmdShow ? window.style | WS_VISIBLE : window.style & ~(uintptr_t)WS_VISIBLE;
	return wasVisible;
}
