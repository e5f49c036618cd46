/* Stand-in for Windows' user32.dll, built as libuser32.so beside vockspace.exe, where Mono
   finds it for [DllImport("user32.dll")]. Its desktop holds one window, the one that the
   environment variable USER32_WINDOW names as "class|title", or none when it is unset. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char window[1024];

/* The handle of the one window when class and title both match it, else NULL. */
void *FindWindow(const char *class_name, const char *window_name)
{
    const char *named = getenv("USER32_WINDOW");
    const char *bar = named ? strchr(named, '|') : NULL;
    if (!bar || !class_name || !window_name
        || strlen(class_name) != (size_t)(bar - named) || strncmp(named, class_name, bar - named) != 0
        || strcmp(bar + 1, window_name) != 0)
        return NULL;
    snprintf(window, sizeof window, "%s", named);
    return window;
}

int SetForegroundWindow(void *handle)
{
    if (handle != window)
        return 0;
    printf("Foreground window: %s\n", window);
    fflush(stdout);
    return 1;
}
