/* Stand-in for the three kernel32.dll functions that the programs call, which Linux lacks.
 * GetPrivateProfileString reads an INI file; the locale pair answers as an en-US Windows
 * (LCID 0x0409, ANSI code page 1252). Strings of CharSet.Unicode imports arrive as UTF-16. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t wchar16;

#define LOCALE_IDEFAULTANSICODEPAGE 0x1004

static void to_utf8(const wchar16 *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        unsigned c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Copies value into the buffer, cut to nSize - 1 characters; returns the characters copied. */
static uint32_t copy_out(const char *value, wchar16 *buffer, uint32_t nSize)
{
    uint32_t n = 0;
    if (nSize == 0) return 0;
    for (; value[n] && n < nSize - 1; n++) buffer[n] = (unsigned char)value[n];
    buffer[n] = 0;
    return n;
}

uint32_t GetPrivateProfileString(const wchar16 *lpAppName, const wchar16 *lpKeyName, const wchar16 *lpDefault,
                                 wchar16 *lpReturnedString, uint32_t nSize, const wchar16 *lpFileName)
{
    char app[256], key[256], def[1024], path[4096], line[4096];
    int in_section = 0;
    size_t len;
    FILE *file;

    to_utf8(lpAppName, app, sizeof app);
    to_utf8(lpKeyName, key, sizeof key);
    to_utf8(lpDefault, def, sizeof def);
    to_utf8(lpFileName, path, sizeof path);

    file = fopen(path, "r");
    while (file && fgets(line, sizeof line, file)) {
        char *text = trim(line), *eq;
        if (*text == '[') {
            char *close = strchr(text, ']');
            if (close) *close = 0;
            in_section = strcasecmp(trim(text + 1), app) == 0;
        } else if (in_section && *text != ';' && (eq = strchr(text, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(text), key) == 0) {
                char *value = trim(eq + 1);
                len = strlen(value);
                /* A value in matching quotes loses them. */
                if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
                    value[len - 1] = 0;
                    value++;
                }
                fclose(file);
                return copy_out(value, lpReturnedString, nSize);
            }
        }
    }
    if (file) fclose(file);
    /* The default loses its trailing blanks. */
    len = strlen(def);
    while (len > 0 && def[len - 1] == ' ') def[--len] = 0;
    return copy_out(def, lpReturnedString, nSize);
}

uint32_t GetSystemDefaultLCID(void)
{
    return 0x0409;
}

int GetLocaleInfo(uint32_t Locale, uint32_t LCType, char *lpLCData, int cchData)
{
    const char *value = "1252";
    int size = (int)strlen(value) + 1;
    if (Locale != 0x0409 || LCType != LOCALE_IDEFAULTANSICODEPAGE) return 0;
    if (cchData == 0) return size;
    if (cchData < size) return 0;
    memcpy(lpLCData, value, size);
    return size;
}
