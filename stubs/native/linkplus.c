/* Stand-in for linkplus.DLL's LINK_CRStrCmp: a similarity from 0 to 1 of two UTF-16 strings,
 * computed as the Jaro-Winkler score of the two strings with their spaces trimmed. A nonzero
 * setting compares letters without regard to case. */
#include <stdint.h>
#include <string.h>

#define MAXLEN 256

static int load(const uint16_t *s, uint16_t *out, int setting)
{
    int n = 0, start = 0, end;
    while (s[start] == ' ') start++;
    for (end = start; s[end] != 0; end++) ;
    while (end > start && s[end - 1] == ' ') end--;
    for (; start < end && n < MAXLEN; start++)
    {
        uint16_t c = s[start];
        if (setting != 0 && c >= 'a' && c <= 'z') c -= 32;
        out[n++] = c;
    }
    return n;
}

double LINK_CRStrCmp(const uint16_t *str1, const uint16_t *str2, int setting)
{
    uint16_t a[MAXLEN], b[MAXLEN];
    char used_a[MAXLEN] = {0}, used_b[MAXLEN] = {0};
    int la = load(str1, a, setting), lb = load(str2, b, setting);
    int window, i, j, k, matches = 0, halftrans = 0, prefix = 0;
    double jaro;

    if (la == 0 && lb == 0) return 1.0;
    if (la == 0 || lb == 0) return 0.0;
    window = (la > lb ? la : lb) / 2 - 1;
    if (window < 0) window = 0;
    for (i = 0; i < la; i++)
        for (j = i > window ? i - window : 0; j <= i + window && j < lb; j++)
            if (!used_b[j] && a[i] == b[j]) { used_a[i] = used_b[j] = 1; matches++; break; }
    if (matches == 0) return 0.0;
    for (i = 0, k = 0; i < la; i++)
    {
        if (!used_a[i]) continue;
        while (!used_b[k]) k++;
        if (a[i] != b[k]) halftrans++;
        k++;
    }
    jaro = ((double)matches / la + (double)matches / lb + (matches - halftrans / 2.0) / matches) / 3.0;
    while (prefix < 4 && prefix < la && prefix < lb && a[prefix] == b[prefix]) prefix++;
    return jaro + prefix * 0.1 * (1.0 - jaro);
}
