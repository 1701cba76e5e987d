/*
 * Stand-in for the Windows DLL entry points that the program's own [DllImport]s call and that
 * Mono lacks on Linux (uxtheme, shell32, comctl32, shlwapi, user32, kernel32). It is mapped to
 * those DLL names with dllmap in src/App.config.
 * There is no Windows shell, theme engine or window manager behind it: every function does nothing
 * and returns the result Windows gives when the call does nothing or fails, so the program's own
 * failure paths run. StrCmpLogicalW, which cannot fail, compares for real, and SHEmptyRecycleBinW
 * empties the freedesktop Trash, which is the Recycle Bin here.
 */
#define _XOPEN_SOURCE 500
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef int32_t BOOL;
typedef int32_t HRESULT;
typedef uint16_t WCHAR;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)

/* uxtheme.dll */
HRESULT SetWindowTheme(void *hwnd, const WCHAR *app, const WCHAR *idList) { return E_NOTIMPL; }

/* shell32.dll */
uint32_t SHChangeNotifyRegister(void *hwnd, int32_t sources, int32_t events, uint32_t msg, int32_t count, void *entries) { return 0; }

/* Removes what lies inside the folder being walked, not the folder itself. */
static int removeEntry(const char *path, const struct stat *status, int type, struct FTW *walk)
{
    return walk->level > 0 ? remove(path) : 0;
}

/* Empties the Trash's files/ and info/ folders, the Trash being $XDG_DATA_HOME/Trash, else
   $HOME/.local/share/Trash, where stubs/ShellLib and stubs/Shell32 find it too. */
HRESULT SHEmptyRecycleBinW(void *hwnd, const WCHAR *rootPath, uint32_t flags)
{
    static const char *parts[] = { "files", "info" };
    const char *data = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
    char folder[4096];
    for (int i = 0; i < 2; i++) {
        if (data && *data)
            snprintf(folder, sizeof folder, "%s/Trash/%s", data, parts[i]);
        else
            snprintf(folder, sizeof folder, "%s/.local/share/Trash/%s", home ? home : "", parts[i]);
        nftw(folder, removeEntry, 16, FTW_DEPTH | FTW_PHYS);
    }
    return S_OK;
}

void *SHGetFileInfo(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return 0; }
HRESULT SHMultiFileProperties(void *dataObject, uint32_t flags) { return E_NOTIMPL; }

/* comctl32.dll */
void *ImageList_GetIcon(void *imageList, int32_t index, uint32_t flags) { return 0; }
BOOL ImageList_Draw(void *imageList, int32_t index, void *hdc, int32_t x, int32_t y, uint32_t style) { return 0; }

/* user32.dll */
intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
void *SetClipboardViewer(void *hwnd) { return 0; }
BOOL ShowWindow(void *hwnd, int32_t command) { return 0; }
BOOL SetForegroundWindow(void *hwnd) { return 0; }
BOOL AnimateWindow(void *hwnd, uint32_t time, uint32_t flags) { return 0; }
void *CreateWindowEx(uint32_t exStyle, const void *cls, const void *name, uint32_t style, int32_t x, int32_t y, int32_t w, int32_t h, void *parent, void *menu, void *instance, void *param) { return 0; }

/* kernel32.dll */
uint32_t GetShortPathName(const void *longPath, void *shortPath, uint32_t size) { return 0; }
void *GetModuleHandle(const void *name) { return 0; }

/* shlwapi.dll: digits are compared as numbers, the rest by code unit, case-insensitively. */
static WCHAR fold(WCHAR c) { return (c >= 'a' && c <= 'z') ? (WCHAR)(c - 32) : c; }
static int digit(WCHAR c) { return c >= '0' && c <= '9'; }

int32_t StrCmpLogicalW(const WCHAR *a, const WCHAR *b)
{
    while (*a && *b) {
        if (digit(*a) && digit(*b)) {
            const WCHAR *ea, *eb;
            while (*a == '0') a++;
            while (*b == '0') b++;
            ea = a; eb = b;
            while (digit(*ea)) ea++;
            while (digit(*eb)) eb++;
            if (ea - a != eb - b) return (ea - a) < (eb - b) ? -1 : 1;
            for (; a < ea; a++, b++)
                if (*a != *b) return *a < *b ? -1 : 1;
            continue;
        }
        if (fold(*a) != fold(*b)) return fold(*a) < fold(*b) ? -1 : 1;
        a++; b++;
    }
    return *a ? 1 : (*b ? -1 : 0);
}
