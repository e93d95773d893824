/* Stand-in for the Windows calls the studio makes on its window (user32) and for its file-open
   dialog (comdlg32), for machines without Windows: there is no window to find or change. The dialog
   answers with the file named beforehand in the environment variable STUDIO_OPEN_FILE, as if the user
   had picked it, and is cancelled when none is named. Built by 001_part/Studio.csproj as user32.dll
   and Comdlg32.dll. */
#include <stdint.h>
#include <stdlib.h>

intptr_t FindWindow(const void *className, const void *windowName) { return 0; }
int SetWindowTextW(intptr_t hwnd, const void *text) { return 0; }
int ShowWindow(intptr_t hwnd, int cmdShow) { return 0; }
intptr_t SetWindowLongPtrW(intptr_t hwnd, int index, intptr_t value) { return 0; }
intptr_t CallWindowProcW(intptr_t proc, intptr_t hwnd, unsigned msg, intptr_t wParam, intptr_t lParam) { return 0; }

/* The start of OPENFILENAMEW, up to the buffer that receives the picked file. */
typedef struct
{
    int32_t structSize;
    void *owner;
    void *instance;
    const uint16_t *filter;
    uint16_t *customFilter;
    int32_t maxCustomFilter;
    int32_t filterIndex;
    uint16_t *file;
    int32_t maxFile;
} OpenFileName;

int GetOpenFileName(OpenFileName *ofn)
{
    const unsigned char *name = (const unsigned char *)getenv("STUDIO_OPEN_FILE");
    int n = 0;
    if (name == NULL || *name == 0)
    {
        return 0;
    }
    /* UTF-8 to UTF-16 (characters of the basic plane). */
    while (*name && n < ofn->maxFile - 1)
    {
        uint16_t c = *name++;
        if (c >= 0xE0) { c = (uint16_t)(((c & 0x0F) << 12) | ((name[0] & 0x3F) << 6) | (name[1] & 0x3F)); name += 2; }
        else if (c >= 0xC0) { c = (uint16_t)(((c & 0x1F) << 6) | (name[0] & 0x3F)); name += 1; }
        ofn->file[n++] = c;
    }
    ofn->file[n] = 0;
    return 1;
}
