/* Stand-in for the Windows calls the studio makes on its window (user32) and for its file-open
   dialog (comdlg32), for machines without Windows: there is no window to find or change, and the
   dialog is cancelled. Built by 001_part/Studio.csproj as user32.dll and Comdlg32.dll. */
#include <stdint.h>

intptr_t FindWindow(const void *className, const void *windowName) { return 0; }
int SetWindowTextW(intptr_t hwnd, const void *text) { return 0; }
int ShowWindow(intptr_t hwnd, int cmdShow) { return 0; }
intptr_t SetWindowLongPtrW(intptr_t hwnd, int index, intptr_t value) { return 0; }
intptr_t CallWindowProcW(intptr_t proc, intptr_t hwnd, unsigned msg, intptr_t wParam, intptr_t lParam) { return 0; }
int GetOpenFileName(void *ofn) { return 0; }
