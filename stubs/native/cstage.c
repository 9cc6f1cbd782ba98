/* Plain stand-in for the native Collaborative Stage library (cstage0205.dll and cstage.dll),
 * built into libcstage0205.so and libcstage.so. It is not the staging algorithm: it holds a small
 * table of schemas chosen by primary site and histology, two small code tables per schema for the
 * table calls, and a calculation that picks the schema and derives its stored outputs from the
 * extension, nodes and metastasis codes by a simple rule of its own. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SITEFAIL 65536u
#define HISTFAIL 131072u
#define EXTAJCCFAIL 2u
#define NODESAJCCFAIL 4u
#define METSAJCCFAIL 8u

typedef struct
{
    char hist[4], site[5], diagnosis_year[4], csver_original[6], behav, grade, age[3], lvi, tsize[3],
        ext[3], exteval, nodes[3], nodeseval, lnpos[2], lnexam[2], mets[2], metseval, ssf[25][3];
    char t[12], tdescr[4], n[12], ndescr[4], m[12], mdescr[4], ajcc[12], ajcc7_t[12], ajcc7_tdescr[4],
        ajcc7_n[12], ajcc7_ndescr[4], ajcc7_m[12], ajcc7_mdescr[4], ajcc7_stage[12], t77[8], n77[8],
        m77[8], ss77[8], t2000[8], n2000[8], m2000[8], ss2000[8];
    char stor_t[3], stor_tdescr[3], stor_n[3], stor_ndescr[3], stor_m[3], stor_mdescr[3], stor_ajcc[3],
        stor_ajcc7_t[4], stor_ajcc7_tdescr[3], stor_ajcc7_n[4], stor_ajcc7_ndescr[3], stor_ajcc7_m[4],
        stor_ajcc7_mdescr[3], stor_ajcc7_stage[4], stor_ss77[3], stor_ss2000[3];
    unsigned int ErrorCode;
    char messages[3000];
} tDatacard;

typedef struct
{
    const char *name;
    const char *sites; /* ranges "C500-C509" or single sites, separated by commas */
    int hist_from, hist_to, hist_from2, hist_to2;
} schema;

/* Earlier rows win, so the schemas chosen by histology come before those chosen by site alone. */
static const schema schemas[] = {
    { "KaposiSarcoma", "C000-C809", 9140, 9140, 0, -1 },
    { "LymphomaOcularAdnexa", "C441,C690,C695-C696", 9590, 9699, 9702, 9729 },
    { "Lymphoma", "C000-C809", 9590, 9699, 9702, 9729 },
    { "MerkelCellPenis", "C600-C609", 8247, 8247, 0, -1 },
    { "MerkelCellScrotum", "C632", 8247, 8247, 0, -1 },
    { "MerkelCellVulva", "C510-C519", 8247, 8247, 0, -1 },
    { "MerkelCellSkin", "C440-C449", 8247, 8247, 0, -1 },
    { "Retinoblastoma", "C692", 9510, 9514, 0, -1 },
    { "SkinEyelid", "C441", 8000, 8246, 8248, 8576 },
    { "CorpusAdenosarcoma", "C540-C549,C559", 8933, 8933, 0, -1 },
    { "CorpusSarcoma", "C540-C549,C559", 8800, 8932, 8934, 9136 },
    { "CorpusCarcinoma", "C540-C549,C559", 8000, 8790, 8980, 8981 },
    { "Brain", "C710-C719", 8000, 9136, 9141, 9582 },
    { "CNSOther", "C700-C709,C720-C729", 8000, 9136, 9141, 9582 },
    { "IntracranialGland", "C751-C753", 8000, 9136, 9141, 9582 },
    { "Breast", "C500-C509", 8000, 9136, 9141, 9582 },
    { "Colon", "C180-C189,C199", 8000, 9136, 9141, 9582 },
    { "Rectum", "C209", 8000, 9136, 9141, 9582 },
    { "Lung", "C340-C349", 8000, 9136, 9141, 9582 },
    { "Pleura", "C384", 8000, 9136, 9141, 9582 },
    { "Prostate", "C619", 8000, 9136, 9141, 9582 },
};
#define SCHEMA_COUNT ((int)(sizeof schemas / sizeof schemas[0]))

/* Each schema's two tables: the code column and the description column of their rows. */
static const char *table_names[] = { "Extension", "Lymph Nodes" };
static const char *table_codes[2][3] = { { "000", "100", "999" }, { "000", "100", "999" } };
static const char *table_descriptions[2][3] = {
    { "In situ", "Localized", "Unknown; extension not stated" },
    { "No regional lymph node involvement", "Regional lymph nodes involved", "Unknown; not stated" } };

static char text[512];
static int current_schema, current_table;
static const char *display_code = "";
static unsigned int last_error;

static int site_in(const char *site, const char *list)
{
    char item[16];
    while (*list)
    {
        size_t len = strcspn(list, ",");
        snprintf(item, sizeof item, "%.*s", (int)len, list);
        if (strchr(item, '-') != NULL)
        {
            if (strncmp(site, item, 4) >= 0 && strncmp(site, item + 5, 4) <= 0) return 1;
        }
        else if (strncmp(site, item, 4) == 0) return 1;
        list += len + (list[len] == ',');
    }
    return 0;
}

/* The schema number (1-based) for a site and histology; 0 when none fits, with *error telling
 * whether the site or only the histology found no schema. */
static int find_schema(const char *site, const char *hist, unsigned int *error)
{
    int i, h = atoi(hist), site_known = 0;
    for (i = 0; i < SCHEMA_COUNT; i++)
    {
        if (!site_in(site, schemas[i].sites)) continue;
        site_known = 1;
        if ((h >= schemas[i].hist_from && h <= schemas[i].hist_to) ||
            (h >= schemas[i].hist_from2 && h <= schemas[i].hist_to2))
        {
            *error = 0;
            return i + 1;
        }
    }
    *error = site_known ? HISTFAIL : SITEFAIL;
    return 0;
}

static int valid_table(int schema, int table)
{
    return schema >= 1 && schema <= SCHEMA_COUNT && table >= 1 && table <= 2;
}

static const char *select_table(int schema, int table)
{
    current_schema = schema;
    current_table = table;
    return valid_table(schema, table) ? "" : NULL;
}

const char *CStage_get_version(void) { return "020550"; }
const char *CStage_get_timestamp(void) { return "2014-06-30 00:00:00"; }
int CStage_code_is_valid(void) { return 1; }
int CStage_get_number_of_schemas(void) { return SCHEMA_COUNT; }

const char *CStage_get_schema_name(int schema)
{
    return schema >= 1 && schema <= SCHEMA_COUNT ? schemas[schema - 1].name : NULL;
}

int CStage_get_schema_number(const char *site, const char *histology, const char *discriminator)
{
    unsigned int error;
    char s[5] = "", h[5] = "";
    (void)discriminator;
    snprintf(s, sizeof s, "%s", site);
    snprintf(h, sizeof h, "%s", histology);
    return find_schema(s, h, &error);
}

int CStage_get_number_of_tables(int schema) { return schema >= 1 && schema <= SCHEMA_COUNT ? 2 : 0; }
int CStage_get_number_of_rows(int schema, int table) { return valid_table(schema, table) ? 3 : 0; }
int CStage_get_number_table_notes(int schema, int table) { return valid_table(schema, table) ? 1 : 0; }
int CStage_get_number_table_footnotes(int schema, int table) { return valid_table(schema, table) ? 1 : 0; }

const char *CStage_get_table_title(int schema, int table)
{
    if (select_table(schema, table) == NULL) return NULL;
    snprintf(text, sizeof text, "%s CS %s", schemas[schema - 1].name, table_names[table - 1]);
    return text;
}

const char *CStage_get_table_subtitle(int schema, int table)
{
    if (select_table(schema, table) == NULL) return NULL;
    snprintf(text, sizeof text, "Sites %s", schemas[schema - 1].sites);
    return text;
}

const char *CStage_get_table_pattern(int schema, int table)
{
    if (select_table(schema, table) == NULL) return NULL;
    return table == 1 ? "EXT" : "NODES";
}

const char *CStage_get_table_note(int schema, int table, int counter)
{
    if (select_table(schema, table) == NULL || counter != 1) return NULL;
    snprintf(text, sizeof text, "Note 1: code the %s of the %s schema.", table_names[table - 1], schemas[schema - 1].name);
    return text;
}

const char *CStage_get_table_footnote(int schema, int table, int counter)
{
    if (select_table(schema, table) == NULL || counter != 1) return NULL;
    return "Footnote 1: 999 means unknown.";
}

const char *CStage_get_descrip_col_header(int schema, int table)
{
    return select_table(schema, table) == NULL ? NULL : "Description";
}

const char *CStage_get_code_col_header(int schema, int table, int column)
{
    if (select_table(schema, table) == NULL || column != 1) return NULL;
    return "Code";
}

const char *CStage_get_description_string(int schema, int table, int row)
{
    if (select_table(schema, table) == NULL || row < 1 || row > 3) return NULL;
    return table_descriptions[table - 1][row - 1];
}

const char *CStage_get_code_string(int schema, int table, int row, int column)
{
    if (select_table(schema, table) == NULL || row < 1 || row > 3 || column != 1) return NULL;
    display_code = table_codes[table - 1][row - 1];
    return display_code;
}

/* These act on the table or card named by the last call. */
const char *CStage_get_display_code(void) { return display_code; }
int CStage_get_table_usage(void) { return valid_table(current_schema, current_table) ? 1 : 0; }
int CStage_get_table_currency(void) { return valid_table(current_schema, current_table) ? 1 : 0; }
int CStage_VB_get_table_role(void) { return 0; }
int CStage_move_naaccr_to_datacard(void) { return 0; }
int CStage_move_datacard_to_naaccr(void) { return 0; }
int CStage_validate_inputs(void) { return last_error == 0 ? 0 : 1; }

static int code(const char *field, int width)
{
    char digits[8];
    int i;
    for (i = 0; i < width; i++)
        if (field[i] < '0' || field[i] > '9') return -1;
    memcpy(digits, field, width);
    digits[width] = '\0';
    return atoi(digits);
}

static void put(char *out, size_t size, const char *value)
{
    size_t len = strlen(value);
    memset(out, 0, size);
    memcpy(out, value, len < size ? len : size - 1);
}

/* T from the extension (000 in situ, then by its first digit), N from the nodes, M from the
 * metastases; the stage group and summary stages follow from those three. */
int CStage_calculate(tDatacard *card)
{
    char site[5], hist[5], t[3], n[3], m[3], stage[3], ss[2], seven[4];
    int ext, nodes, mets;

    snprintf(site, sizeof site, "%.4s", card->site);
    snprintf(hist, sizeof hist, "%.4s", card->hist);
    memset(card->messages, 0, sizeof card->messages);
    if (find_schema(site, hist, &card->ErrorCode) == 0)
    {
        snprintf(card->messages, sizeof card->messages, "No schema fits site %s and histology %s.", site, hist);
        last_error = card->ErrorCode;
        return 0;
    }
    ext = code(card->ext, 3);
    nodes = code(card->nodes, 3);
    mets = code(card->mets, 2);
    card->ErrorCode = (ext < 0 ? EXTAJCCFAIL : 0) | (nodes < 0 ? NODESAJCCFAIL : 0) | (mets < 0 ? METSAJCCFAIL : 0);
    last_error = card->ErrorCode;

    if (ext < 0 || ext == 999) strcpy(t, "99");
    else if (ext == 0) strcpy(t, "05");
    else snprintf(t, sizeof t, "%d0", ext / 100 > 4 ? 4 : ext / 100);
    strcpy(n, nodes < 0 || nodes == 999 ? "99" : nodes == 0 ? "00" : "10");
    strcpy(m, mets < 0 || mets == 99 ? "99" : mets == 0 ? "00" : "10");
    if (strcmp(m, "10") == 0) { strcpy(stage, "70"); strcpy(ss, "7"); }
    else if (strcmp(t, "99") == 0 || strcmp(n, "99") == 0 || strcmp(m, "99") == 0) { strcpy(stage, "99"); strcpy(ss, "9"); }
    else if (strcmp(n, "10") == 0) { strcpy(stage, "50"); strcpy(ss, ext > 100 ? "4" : "3"); }
    else if (strcmp(t, "05") == 0) { strcpy(stage, "00"); strcpy(ss, "0"); }
    else { snprintf(stage, sizeof stage, "%c0", t[0]); strcpy(ss, ext > 100 ? "2" : "1"); }

    put(card->stor_t, sizeof card->stor_t, t);
    put(card->stor_n, sizeof card->stor_n, n);
    put(card->stor_m, sizeof card->stor_m, m);
    put(card->stor_ajcc, sizeof card->stor_ajcc, stage);
    put(card->stor_tdescr, sizeof card->stor_tdescr, "c");
    put(card->stor_ndescr, sizeof card->stor_ndescr, "c");
    put(card->stor_mdescr, sizeof card->stor_mdescr, "c");
    snprintf(seven, sizeof seven, "%s0", t); put(card->stor_ajcc7_t, sizeof card->stor_ajcc7_t, seven);
    snprintf(seven, sizeof seven, "%s0", n); put(card->stor_ajcc7_n, sizeof card->stor_ajcc7_n, seven);
    snprintf(seven, sizeof seven, "%s0", m); put(card->stor_ajcc7_m, sizeof card->stor_ajcc7_m, seven);
    snprintf(seven, sizeof seven, "%s0", stage); put(card->stor_ajcc7_stage, sizeof card->stor_ajcc7_stage, seven);
    put(card->stor_ajcc7_tdescr, sizeof card->stor_ajcc7_tdescr, "c");
    put(card->stor_ajcc7_ndescr, sizeof card->stor_ajcc7_ndescr, "c");
    put(card->stor_ajcc7_mdescr, sizeof card->stor_ajcc7_mdescr, "c");
    put(card->stor_ss77, sizeof card->stor_ss77, ss);
    put(card->stor_ss2000, sizeof card->stor_ss2000, ss);
    return 0;
}
