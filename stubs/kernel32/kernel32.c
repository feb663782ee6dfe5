/*
 * Stand-in for the two INI-file calls of Windows' kernel32 that SyvoRia's ConfigHelper imports,
 * GetPrivateProfileString and WritePrivateProfileString, for hosts without Windows. Mono loads it
 * as libkernel32.so from beside SyvoRia.dll. Strings arrive as UTF-8. Section and key names match
 * without regard to case, and spaces around names and values are trimmed.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* Copies s without its outer spaces into out (at most n bytes, terminated). */
static void trim(const char *s, size_t len, char *out, size_t n)
{
    while (len > 0 && isspace((unsigned char)*s)) { s++; len--; }
    while (len > 0 && isspace((unsigned char)s[len - 1])) len--;
    if (len >= n) len = n - 1;
    memcpy(out, s, len);
    out[len] = 0;
}

/* Reads the whole file; NULL when it is missing. */
static char *load(const char *path, long *size)
{
    FILE *f = fopen(path, "rb");
    char *text;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc(*size + 1);
    *size = (long)fread(text, 1, *size, f);
    text[*size] = 0;
    fclose(f);
    return text;
}

/*
 * Looks for the section and key in text. Sets *section_end to where the section's lines end (or -1
 * when there is no such section), and on a found key *line and *line_end to its line and *value to
 * the start of its value. Returns 1 when the key is found.
 */
static int find(const char *text, const char *section, const char *key,
                long *section_end, long *line, long *line_end, long *value)
{
    char name[1024];
    int in_section = 0;
    const char *p = text;
    *section_end = -1;
    while (*p) {
        const char *end = strchr(p, '\n');
        const char *eq;
        long len = end ? end - p : (long)strlen(p);
        trim(p, len, name, sizeof name);
        if (name[0] == '[') {
            char *close = strchr(name, ']');
            if (close) *close = 0;
            trim(name + 1, strlen(name + 1), name, sizeof name);
            in_section = strcasecmp(name, section) == 0;
        } else if (in_section && name[0] && name[0] != ';'
                   && (eq = memchr(p, '=', len)) != NULL) {
            trim(p, eq - p, name, sizeof name);
            if (strcasecmp(name, key) == 0) {
                *line = p - text;
                *line_end = p - text + len;
                *value = eq + 1 - text;
                return 1;
            }
        }
        if (in_section) *section_end = p - text + len + (end ? 1 : 0);
        p += len + (end ? 1 : 0);
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char key_trimmed[1024], section_trimmed[1024];
    long n = 0, section_end, line, line_end, value;
    char *text = load(filePath, &n);
    const char *result = def ? def : "";
    size_t len = strlen(result);
    if (size <= 0) return 0;
    trim(section, strlen(section), section_trimmed, sizeof section_trimmed);
    trim(key, strlen(key), key_trimmed, sizeof key_trimmed);
    if (text && find(text, section_trimmed, key_trimmed, &section_end, &line, &line_end, &value)) {
        result = text + value;
        len = line_end - value;
    }
    trim(result, len, retVal, size);
    free(text);
    return (int)strlen(retVal);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    char key_trimmed[1024], section_trimmed[1024], value_trimmed[4096];
    long n = 0, section_end, line, line_end, value;
    char *text = load(filePath, &n);
    FILE *f;
    trim(section, strlen(section), section_trimmed, sizeof section_trimmed);
    trim(key, strlen(key), key_trimmed, sizeof key_trimmed);
    trim(val, strlen(val), value_trimmed, sizeof value_trimmed);
    if (!text) text = calloc(1, 1);
    f = fopen(filePath, "wb");
    if (!f) { free(text); return 0; }
    if (find(text, section_trimmed, key_trimmed, &section_end, &line, &line_end, &value)) {
        /* The key's line is written anew; the rest of the file stays as it was. */
        long rest = text[line_end] == '\n' ? line_end + 1 : line_end;
        fwrite(text, 1, line, f);
        fprintf(f, "%s=%s\n", key_trimmed, value_trimmed);
        fputs(text + rest, f);
    } else if (section_end >= 0) {
        fwrite(text, 1, section_end, f);
        if (section_end > 0 && text[section_end - 1] != '\n') fputs("\n", f);
        fprintf(f, "%s=%s\n", key_trimmed, value_trimmed);
        fputs(text + section_end, f);
    } else {
        fputs(text, f);
        if (n > 0 && text[n - 1] != '\n') fputs("\n", f);
        fprintf(f, "[%s]\n%s=%s\n", section_trimmed, key_trimmed, value_trimmed);
    }
    fclose(f);
    free(text);
    return 1;
}
