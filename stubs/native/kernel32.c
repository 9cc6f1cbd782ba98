/* Stand-in for the one Windows kernel32 call the program makes: GetPrivateProfileString, reading
 * an INI file. Built into libkernel32.so, which Mono loads for DllImport("kernel32").
 * A relative file name is looked up in the folder named by WINDIR, as Windows looks it up in the
 * Windows directory. Sections and keys match without regard to case; the default is returned
 * when either is absent; the value is cut to size - 1 characters. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *buffer, int size)
{
    int n = (int)strlen(value);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(buffer, value, n);
    buffer[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    char path[4096], line[4096];
    int in_section = 0;
    FILE *f;
    const char *windir = getenv("WINDIR");

    if (file[0] != '/' && windir != NULL)
        snprintf(path, sizeof path, "%s/%s", windir, file);
    else
        snprintf(path, sizeof path, "%s", file);
    f = fopen(path, "r");
    if (f != NULL)
    {
        while (fgets(line, sizeof line, f) != NULL)
        {
            char *s = trim(line), *eq;
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close != NULL) *close = '\0';
                in_section = strcasecmp(trim(s + 1), section) == 0;
                continue;
            }
            if (!in_section || *s == ';' || (eq = strchr(s, '=')) == NULL) continue;
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0)
            {
                int n = copy_out(trim(eq + 1), buffer, size);
                fclose(f);
                return n;
            }
        }
        fclose(f);
    }
    return copy_out(def != NULL ? def : "", buffer, size);
}
