/* Stand-in for Windows' user32.dll on Linux: GetForegroundWindow is the X server's input focus window, 0 without a display. */
typedef unsigned long Window;
void *XOpenDisplay(const char *name);
int XGetInputFocus(void *display, Window *focus, int *revert);
int XCloseDisplay(void *display);

void *GetForegroundWindow(void)
{
    Window focus = 0;
    int revert;
    void *display = XOpenDisplay(0);
    if (!display) return 0;
    XGetInputFocus(display, &focus, &revert);
    XCloseDisplay(display);
    return (void *)focus;
}
