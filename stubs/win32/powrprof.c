/* Stand-in for the Windows power API (powrprof.dll): the machine's power-scheme store, kept in one
   file that every process shares. */
/* Seeded with the three default schemes and the few Windows settings the code names; power status
   and platform role come from Linux's power-supply and sleep-state files. */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef unsigned char guid_t[16];

#define OK 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

#define ACCESS_SCHEME 16
#define ACCESS_SUBGROUP 17
#define ACCESS_INDIVIDUAL_SETTING 18

#define MAX_SCHEMES 32
#define MAX_SUBGROUPS 32
#define MAX_SETTINGS 64
#define MAX_POSSIBLE 16

enum { AC, DC };
/* Personality values as the personality setting holds them. */
enum { SAVER, PERFORMANCE, BALANCED };

typedef struct { unsigned char *data; DWORD size; } blob_t;

typedef struct { int used; blob_t name; DWORD type; blob_t value; } possible_t;

typedef struct {
    guid_t id, subgroup;
    blob_t name, description, units;
    DWORD attributes, min, max, inc;
    possible_t possible[MAX_POSSIBLE];
    int has_default[3][2];
    DWORD defaults[3][2];
} setting_t;

typedef struct { guid_t id; blob_t name, description; } subgroup_t;

typedef struct { guid_t setting; int has[2]; DWORD value[2]; } value_t;

typedef struct {
    guid_t id;
    blob_t name, description;
    int nvalues;
    value_t values[MAX_SETTINGS];
} scheme_t;

static scheme_t schemes[MAX_SCHEMES];
static int nschemes;
static subgroup_t subgroups[MAX_SUBGROUPS];
static int nsubgroups;
static setting_t settings[MAX_SETTINGS];
static int nsettings;
static guid_t active;

/* A GUID handed back is allocated per call, as the system allocates it; the caller frees it. */
static unsigned char *returned_guid(const unsigned char *id)
{
    unsigned char *copy = malloc(16);
    if (copy) memcpy(copy, id, 16);
    return copy;
}

static const char *personality_ids[3] = {
    "a1841308-3541-4fab-bc81-f71556f20b4a", "8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c", "381b4222-f694-41f0-9685-ff5bb260df2e" };
static const char *personality_names[3] = { "Power saver", "High performance", "Balanced" };
static const char *NO_SUBGROUP = "fea3413e-7e05-4911-9a71-700331f1c294";
static const char *PERSONALITY = "245d8541-3943-4422-b025-13a784f679b7";

/* Parses a GUID's text into the byte order Windows keeps it in memory. */
static void parse(const char *text, unsigned char *g)
{
    static const int order[16] = { 3, 2, 1, 0, 5, 4, 7, 6, 8, 9, 10, 11, 12, 13, 14, 15 };
    int i = 0;
    for (; *text && i < 16; text++) {
        if (*text == '-') continue;
        unsigned int byte;
        sscanf(text, "%2x", &byte);
        g[order[i++]] = (unsigned char)byte;
        text++;
    }
}

static int same(const unsigned char *a, const char *text)
{
    guid_t g;
    parse(text, g);
    return memcmp(a, g, 16) == 0;
}

static void set_blob(blob_t *b, const void *data, DWORD size)
{
    free(b->data);
    b->data = size ? malloc(size) : NULL;
    if (size) memcpy(b->data, data, size);
    b->size = size;
}

/* Stores ASCII text as the UTF-16 the API speaks, with its terminator. */
static void set_text(blob_t *b, const char *text)
{
    DWORD n = (DWORD)strlen(text) + 1;
    unsigned char *w = calloc(n, 2);
    for (DWORD i = 0; i < n; i++) w[2 * i] = (unsigned char)text[i];
    set_blob(b, w, 2 * n);
    free(w);
}

/* A null buffer asks for the size; a short one gets ERROR_MORE_DATA. */
static DWORD get_blob(const blob_t *b, unsigned char *buffer, DWORD *size)
{
    if (!b->size) return ERROR_FILE_NOT_FOUND;
    if (!buffer) { *size = b->size; return OK; }
    if (*size < b->size) { *size = b->size; return ERROR_MORE_DATA; }
    memcpy(buffer, b->data, b->size);
    *size = b->size;
    return OK;
}

static scheme_t *find_scheme(const unsigned char *id)
{
    for (int i = 0; id && i < nschemes; i++)
        if (!memcmp(schemes[i].id, id, 16)) return &schemes[i];
    return NULL;
}

static subgroup_t *find_subgroup(const unsigned char *id)
{
    for (int i = 0; id && i < nsubgroups; i++)
        if (!memcmp(subgroups[i].id, id, 16)) return &subgroups[i];
    return NULL;
}

static subgroup_t *add_subgroup(const unsigned char *id)
{
    subgroup_t *s = find_subgroup(id);
    if (s || nsubgroups == MAX_SUBGROUPS) return s;
    s = &subgroups[nsubgroups++];
    memset(s, 0, sizeof *s);
    memcpy(s->id, id, 16);
    return s;
}

static setting_t *find_setting(const unsigned char *subgroup, const unsigned char *id)
{
    for (int i = 0; subgroup && id && i < nsettings; i++)
        if (!memcmp(settings[i].id, id, 16) && !memcmp(settings[i].subgroup, subgroup, 16)) return &settings[i];
    return NULL;
}

static value_t *find_value(scheme_t *s, const unsigned char *setting, int create)
{
    for (int i = 0; i < s->nvalues; i++)
        if (!memcmp(s->values[i].setting, setting, 16)) return &s->values[i];
    if (!create || s->nvalues == MAX_SETTINGS) return NULL;
    value_t *v = &s->values[s->nvalues++];
    memset(v, 0, sizeof *v);
    memcpy(v->setting, setting, 16);
    return v;
}

/* The personality a default scheme stands for, or that a scheme holds; -1 if none. */
static int personality_of(const unsigned char *id)
{
    for (int p = 0; p < 3; p++)
        if (id && same(id, personality_ids[p])) return p;
    scheme_t *s = find_scheme(id);
    guid_t g;
    parse(PERSONALITY, g);
    value_t *v = s ? find_value(s, g, 0) : NULL;
    return v && v->has[AC] && v->value[AC] < 3 ? (int)v->value[AC] : -1;
}

static setting_t *seed_setting(const char *subgroup, const char *id, const char *name, DWORD attributes)
{
    setting_t *s = &settings[nsettings++];
    memset(s, 0, sizeof *s);
    parse(subgroup, s->subgroup);
    parse(id, s->id);
    set_text(&s->name, name);
    s->attributes = attributes;
    return s;
}

static void seed_possible(setting_t *s, int count, const char **names)
{
    for (int i = 0; i < count; i++) {
        s->possible[i].used = 1;
        set_text(&s->possible[i].name, names[i]);
        set_blob(&s->possible[i].value, &i, 4);
    }
}

static void seed_defaults(setting_t *s, DWORD saver_ac, DWORD saver_dc, DWORD perf_ac, DWORD perf_dc, DWORD bal_ac, DWORD bal_dc)
{
    DWORD d[3][2] = { { saver_ac, saver_dc }, { perf_ac, perf_dc }, { bal_ac, bal_dc } };
    memcpy(s->defaults, d, sizeof d);
    for (int p = 0; p < 3; p++) s->has_default[p][AC] = s->has_default[p][DC] = 1;
}

static void seed_subgroup(const char *id, const char *name)
{
    guid_t g;
    parse(id, g);
    set_text(&add_subgroup(g)->name, name);
}

/* The three default schemes, Balanced active; their values come from the personality defaults. */
static void seed_schemes(void)
{
    guid_t personality;
    parse(PERSONALITY, personality);
    nschemes = 0;
    for (int p = BALANCED; p >= SAVER; p--) {
        scheme_t *s = &schemes[nschemes++];
        memset(s, 0, sizeof *s);
        parse(personality_ids[p], s->id);
        set_text(&s->name, personality_names[p]);
        value_t *v = find_value(s, personality, 1);
        v->has[AC] = v->has[DC] = 1;
        v->value[AC] = v->value[DC] = (DWORD)p;
    }
    memcpy(active, schemes[0].id, 16);
}

/* Calls visit on every name, description, units and possible value the store holds. */
static void each_blob(void (*visit)(blob_t *, FILE *), FILE *f)
{
    for (int i = 0; i < nschemes; i++) { visit(&schemes[i].name, f); visit(&schemes[i].description, f); }
    for (int i = 0; i < nsubgroups; i++) { visit(&subgroups[i].name, f); visit(&subgroups[i].description, f); }
    for (int i = 0; i < nsettings; i++) {
        visit(&settings[i].name, f); visit(&settings[i].description, f); visit(&settings[i].units, f);
        for (int k = 0; k < MAX_POSSIBLE; k++) { visit(&settings[i].possible[k].name, f); visit(&settings[i].possible[k].value, f); }
    }
}

static void drop_blob(blob_t *b, FILE *f) { free(b->data); b->data = NULL; b->size = 0; }

static void save_blob(blob_t *b, FILE *f) { fwrite(&b->size, sizeof b->size, 1, f); fwrite(b->data, 1, b->size, f); }

static void load_blob(blob_t *b, FILE *f)
{
    b->data = NULL;
    if (fread(&b->size, sizeof b->size, 1, f) != 1 || !b->size || !(b->data = malloc(b->size)) || fread(b->data, 1, b->size, f) != b->size)
        b->size = 0;
}

static void seed(void)
{
    static const char *yes_no[] = { "No", "Yes" };
    static const char *actions[] = { "Do nothing", "Sleep", "Hibernate", "Shut down" };
    each_blob(drop_blob, NULL);
    nschemes = nsubgroups = nsettings = 0;
    seed_subgroup(NO_SUBGROUP, "Settings belonging to no subgroup");
    seed_subgroup("4f971e89-eebd-4455-a8de-9e59040e7347", "Power buttons and lid");
    seed_subgroup("238c9fa8-0aad-41ed-83f4-97be242c8f20", "Sleep");

    setting_t *s = seed_setting(NO_SUBGROUP, "0e796bdb-100d-47d6-a2d5-f7d2daa51f51", "Require a password on wakeup", 0);
    seed_possible(s, 2, yes_no);
    seed_defaults(s, 1, 1, 1, 1, 1, 1);
    s = seed_setting(NO_SUBGROUP, PERSONALITY, "Power Scheme Personality", 1);
    seed_possible(s, 3, personality_names);
    s = seed_setting("4f971e89-eebd-4455-a8de-9e59040e7347", "96996bc0-ad50-47ec-923b-6f41874dd9eb", "Sleep button action", 0);
    seed_possible(s, 4, actions);
    seed_defaults(s, 1, 1, 1, 1, 1, 1);
    s = seed_setting("238c9fa8-0aad-41ed-83f4-97be242c8f20", "9d7815a6-7ee4-497e-8888-515a05f02364", "Hibernate after", 0);
    set_text(&s->units, "Seconds");
    s->max = 0xFFFFFFFF;
    s->inc = 1;
    seed_defaults(s, 3600, 1800, 0, 10800, 0, 10800);
    seed_schemes();
}

/* The store's file: POWER_SCHEME_STORE, else power-schemes in TMPDIR or /tmp. Its tables are
   written as they lie in memory, each name or value after them as its size and its bytes. */

typedef struct { char path[1024]; int exists; dev_t dev; ino_t ino; off_t size; struct timespec mtime; } stamp_t;

static stamp_t loaded;

static void stamp(stamp_t *t)
{
    const char *path = getenv("POWER_SCHEME_STORE"), *dir = getenv("TMPDIR");
    struct stat st;
    memset(t, 0, sizeof *t);
    if (path && *path) snprintf(t->path, sizeof t->path, "%s", path);
    else snprintf(t->path, sizeof t->path, "%s/power-schemes", dir && *dir ? dir : "/tmp");
    if (stat(t->path, &st)) return;
    t->exists = 1;
    t->dev = st.st_dev;
    t->ino = st.st_ino;
    t->size = st.st_size;
    t->mtime = st.st_mtim;
}

/* Reads the store again when its file changed since this process last read or wrote it; without
   the file, the store starts from the seed. */
static void load(void)
{
    stamp_t now;
    stamp(&now);
    if (!memcmp(&now, &loaded, sizeof now)) return;
    loaded = now;
    FILE *f = now.exists ? fopen(now.path, "rb") : NULL;
    if (!f) { seed(); return; }
    each_blob(drop_blob, NULL);
    if (fread(active, 16, 1, f) != 1 || fread(&nschemes, sizeof nschemes, 1, f) != 1 || fread(schemes, sizeof *schemes, (size_t)nschemes, f) != (size_t)nschemes
        || fread(&nsubgroups, sizeof nsubgroups, 1, f) != 1 || fread(subgroups, sizeof *subgroups, (size_t)nsubgroups, f) != (size_t)nsubgroups
        || fread(&nsettings, sizeof nsettings, 1, f) != 1 || fread(settings, sizeof *settings, (size_t)nsettings, f) != (size_t)nsettings)
        nschemes = nsubgroups = nsettings = 0;
    each_blob(load_blob, f);
    fclose(f);
}

/* Writes the store after a change that succeeded, through a new file that replaces the old one. */
static DWORD save(DWORD result)
{
    char temporary[1100];
    if (result != OK) return result;
    snprintf(temporary, sizeof temporary, "%s.%d", loaded.path, (int)getpid());
    FILE *f = fopen(temporary, "wb");
    if (!f) return result;
    fwrite(active, 16, 1, f);
    fwrite(&nschemes, sizeof nschemes, 1, f);
    fwrite(schemes, sizeof *schemes, (size_t)nschemes, f);
    fwrite(&nsubgroups, sizeof nsubgroups, 1, f);
    fwrite(subgroups, sizeof *subgroups, (size_t)nsubgroups, f);
    fwrite(&nsettings, sizeof nsettings, 1, f);
    fwrite(settings, sizeof *settings, (size_t)nsettings, f);
    each_blob(save_blob, f);
    fclose(f);
    rename(temporary, loaded.path);
    stamp(&loaded);
    return result;
}

__attribute__((constructor)) static void start(void)
{
    srand((unsigned)time(NULL) ^ (unsigned)getpid());
}

/* Schemes */

DWORD PowerGetActiveScheme(void *root, unsigned char **scheme)
{
    load();
    *scheme = returned_guid(active);
    return OK;
}

DWORD PowerSetActiveScheme(void *root, const unsigned char *scheme)
{
    load();
    if (!find_scheme(scheme)) return ERROR_FILE_NOT_FOUND;
    memcpy(active, scheme, 16);
    return save(OK);
}

DWORD PowerDuplicateScheme(void *root, const unsigned char *source, unsigned char **destination)
{
    load();
    scheme_t *from = find_scheme(source);
    if (!from) return ERROR_FILE_NOT_FOUND;
    if (nschemes == MAX_SCHEMES) return ERROR_ACCESS_DENIED;
    scheme_t *to = &schemes[nschemes++];
    *to = *from;
    memset(&to->name, 0, sizeof to->name);
    memset(&to->description, 0, sizeof to->description);
    set_blob(&to->name, from->name.data, from->name.size);
    set_blob(&to->description, from->description.data, from->description.size);
    for (int i = 0; i < 16; i++) to->id[i] = (unsigned char)rand();
    to->id[7] = (to->id[7] & 0x0F) | 0x40;
    to->id[8] = (to->id[8] & 0x3F) | 0x80;
    *destination = returned_guid(to->id);
    return save(OK);
}

/* The active scheme cannot be deleted. */
DWORD PowerDeleteScheme(void *root, const unsigned char *scheme)
{
    load();
    scheme_t *s = find_scheme(scheme);
    if (!s) return ERROR_FILE_NOT_FOUND;
    if (!memcmp(s->id, active, 16)) return ERROR_ACCESS_DENIED;
    free(s->name.data);
    free(s->description.data);
    memmove(s, s + 1, (size_t)(schemes + --nschemes - s) * sizeof *s);
    return save(OK);
}

/* Drops the scheme's own values but its personality, so it reads its personality's defaults. */
DWORD PowerRestoreIndividualDefaultPowerScheme(const unsigned char *scheme)
{
    load();
    scheme_t *s = find_scheme(scheme);
    if (!s) return ERROR_FILE_NOT_FOUND;
    guid_t personality;
    parse(PERSONALITY, personality);
    value_t keep = *find_value(s, personality, 1);
    s->nvalues = 1;
    s->values[0] = keep;
    return save(OK);
}

DWORD PowerRestoreDefaultPowerSchemes(void)
{
    load();
    for (int i = 0; i < nschemes; i++) {
        free(schemes[i].name.data);
        free(schemes[i].description.data);
    }
    seed_schemes();
    return save(OK);
}

DWORD PowerEnumerate(void *root, const unsigned char *scheme, const unsigned char *subgroup, DWORD access, DWORD index, unsigned char *buffer, DWORD *size)
{
    load();
    const unsigned char *found = NULL;
    if (access == ACCESS_SCHEME) {
        if (index < (DWORD)nschemes) found = schemes[index].id;
    } else if (access == ACCESS_SUBGROUP) {
        if (!find_scheme(scheme)) return ERROR_FILE_NOT_FOUND;
        if (index < (DWORD)nsubgroups) found = subgroups[index].id;
    } else if (access == ACCESS_INDIVIDUAL_SETTING) {
        if (!find_scheme(scheme) || !subgroup) return ERROR_FILE_NOT_FOUND;
        for (int i = 0; i < nsettings && !found; i++)
            if (!memcmp(settings[i].subgroup, subgroup, 16) && index-- == 0) found = settings[i].id;
    } else
        return ERROR_INVALID_PARAMETER;
    if (!found) return ERROR_NO_MORE_ITEMS;
    blob_t b = { (unsigned char *)found, 16 };
    return get_blob(&b, buffer, size);
}

/* Names and descriptions: of a setting, else of a subgroup, else of the scheme. */

static blob_t *text_of(const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, int description, int create)
{
    if (setting) {
        setting_t *s = find_setting(subgroup, setting);
        return !s ? NULL : description ? &s->description : &s->name;
    }
    if (subgroup) {
        subgroup_t *g = create ? add_subgroup(subgroup) : find_subgroup(subgroup);
        return !g ? NULL : description ? &g->description : &g->name;
    }
    scheme_t *s = find_scheme(scheme);
    return !s ? NULL : description ? &s->description : &s->name;
}

static DWORD read_text(const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, int description, unsigned char *buffer, DWORD *size)
{
    static const blob_t empty = { (unsigned char *)"\0", 2 };
    blob_t *b = text_of(scheme, subgroup, setting, description, 0);
    if (!b) return ERROR_FILE_NOT_FOUND;
    return get_blob(b->size ? b : &empty, buffer, size);
}

static DWORD write_text(const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, int description, const unsigned char *buffer, DWORD size)
{
    blob_t *b = text_of(scheme, subgroup, setting, description, 1);
    if (!b) return ERROR_FILE_NOT_FOUND;
    set_blob(b, buffer, size);
    return OK;
}

DWORD PowerReadFriendlyName(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, unsigned char *buffer, DWORD *size)
{ load(); return read_text(scheme, subgroup, setting, 0, buffer, size); }

DWORD PowerWriteFriendlyName(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, const unsigned char *buffer, DWORD size)
{ load(); return save(write_text(scheme, subgroup, setting, 0, buffer, size)); }

DWORD PowerReadDescription(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, unsigned char *buffer, DWORD *size)
{ load(); return read_text(scheme, subgroup, setting, 1, buffer, size); }

DWORD PowerWriteDescription(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, const unsigned char *buffer, DWORD size)
{ load(); return save(write_text(scheme, subgroup, setting, 1, buffer, size)); }

/* Values: a scheme's own value, else its personality's default. */

static DWORD read_value(const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, int k, DWORD *value)
{
    scheme_t *s = find_scheme(scheme);
    setting_t *st = find_setting(subgroup, setting);
    value_t *v = s && st ? find_value(s, setting, 0) : NULL;
    int p = personality_of(scheme);
    *value = 0;
    if (v && v->has[k]) *value = v->value[k];
    else if (st && p >= 0 && st->has_default[p][k]) *value = st->defaults[p][k];
    else return ERROR_FILE_NOT_FOUND;
    return OK;
}

static DWORD write_value(const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, int k, DWORD value)
{
    scheme_t *s = find_scheme(scheme);
    if (!s || !find_setting(subgroup, setting)) return ERROR_FILE_NOT_FOUND;
    value_t *v = find_value(s, setting, 1);
    if (!v) return ERROR_ACCESS_DENIED;
    v->has[k] = 1;
    v->value[k] = value;
    return OK;
}

DWORD PowerReadACValueIndex(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_value(scheme, subgroup, setting, AC, value); }

DWORD PowerReadDCValueIndex(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_value(scheme, subgroup, setting, DC, value); }

DWORD PowerWriteACValueIndex(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_value(scheme, subgroup, setting, AC, value)); }

DWORD PowerWriteDCValueIndex(void *root, const unsigned char *scheme, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_value(scheme, subgroup, setting, DC, value)); }

/* Defaults are kept per personality, named by its default scheme or by any scheme of it. */

static DWORD read_default(const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, int k, DWORD *value)
{
    setting_t *s = find_setting(subgroup, setting);
    int p = personality_of(personality);
    *value = 0;
    if (!s || p < 0 || !s->has_default[p][k]) return ERROR_FILE_NOT_FOUND;
    *value = s->defaults[p][k];
    return OK;
}

static DWORD write_default(const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, int k, DWORD value)
{
    setting_t *s = find_setting(subgroup, setting);
    int p = personality_of(personality);
    if (!s || p < 0) return ERROR_FILE_NOT_FOUND;
    s->has_default[p][k] = 1;
    s->defaults[p][k] = value;
    return OK;
}

DWORD PowerReadACDefaultIndex(void *root, const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_default(personality, subgroup, setting, AC, value); }

DWORD PowerReadDCDefaultIndex(void *root, const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_default(personality, subgroup, setting, DC, value); }

DWORD PowerWriteACDefaultIndex(void *root, const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_default(personality, subgroup, setting, AC, value)); }

DWORD PowerWriteDCDefaultIndex(void *root, const unsigned char *personality, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_default(personality, subgroup, setting, DC, value)); }

/* Setting definitions */

DWORD PowerCreateSetting(void *root, const unsigned char *subgroup, const unsigned char *setting)
{
    load();
    if (!subgroup || !setting) return ERROR_INVALID_PARAMETER;
    if (find_setting(subgroup, setting)) return OK;
    if (nsettings == MAX_SETTINGS || !add_subgroup(subgroup)) return ERROR_ACCESS_DENIED;
    setting_t *s = &settings[nsettings++];
    memset(s, 0, sizeof *s);
    memcpy(s->subgroup, subgroup, 16);
    memcpy(s->id, setting, 16);
    return save(OK);
}

/* Removes one setting, or with no setting a whole subgroup and its settings. */
DWORD PowerRemovePowerSetting(const unsigned char *subgroup, const unsigned char *setting)
{
    load();
    int removed = 0;
    for (int i = 0; subgroup && i < nsettings; i++)
        if (!memcmp(settings[i].subgroup, subgroup, 16) && (!setting || !memcmp(settings[i].id, setting, 16))) {
            memmove(&settings[i], &settings[i + 1], (size_t)(--nsettings - i) * sizeof *settings);
            i--;
            removed = 1;
        }
    subgroup_t *g = setting ? NULL : find_subgroup(subgroup);
    if (g) {
        memmove(g, g + 1, (size_t)(subgroups + --nsubgroups - g) * sizeof *g);
        removed = 1;
    }
    return save(removed ? OK : ERROR_FILE_NOT_FOUND);
}

DWORD PowerReadSettingAttributes(const unsigned char *subgroup, const unsigned char *setting)
{
    load();
    setting_t *s = find_setting(subgroup, setting);
    return s ? s->attributes : 0;
}

DWORD PowerWriteSettingAttributes(const unsigned char *subgroup, const unsigned char *setting, DWORD attributes)
{
    load();
    setting_t *s = find_setting(subgroup, setting);
    if (!s) return ERROR_FILE_NOT_FOUND;
    s->attributes = attributes;
    return save(OK);
}

static DWORD *range_field(const unsigned char *subgroup, const unsigned char *setting, int field)
{
    setting_t *s = find_setting(subgroup, setting);
    return !s ? NULL : field == 0 ? &s->min : field == 1 ? &s->max : &s->inc;
}

static DWORD read_range(const unsigned char *subgroup, const unsigned char *setting, int field, DWORD *value)
{
    DWORD *f = range_field(subgroup, setting, field);
    *value = f ? *f : 0;
    return f ? OK : ERROR_FILE_NOT_FOUND;
}

static DWORD write_range(const unsigned char *subgroup, const unsigned char *setting, int field, DWORD value)
{
    DWORD *f = range_field(subgroup, setting, field);
    if (!f) return ERROR_FILE_NOT_FOUND;
    *f = value;
    return OK;
}

DWORD PowerReadValueMin(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_range(subgroup, setting, 0, value); }

DWORD PowerReadValueMax(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_range(subgroup, setting, 1, value); }

DWORD PowerReadValueIncrement(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD *value)
{ load(); return read_range(subgroup, setting, 2, value); }

DWORD PowerWriteValueMin(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_range(subgroup, setting, 0, value)); }

DWORD PowerWriteValueMax(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_range(subgroup, setting, 1, value)); }

DWORD PowerWriteValueIncrement(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD value)
{ load(); return save(write_range(subgroup, setting, 2, value)); }

/* Only a range setting has units. */
DWORD PowerReadValueUnitsSpecifier(void *root, const unsigned char *subgroup, const unsigned char *setting, unsigned char *buffer, DWORD *size)
{
    load();
    setting_t *s = find_setting(subgroup, setting);
    return s ? get_blob(&s->units, buffer, size) : ERROR_FILE_NOT_FOUND;
}

DWORD PowerWriteValueUnitsSpecifier(void *root, const unsigned char *subgroup, const unsigned char *setting, const unsigned char *buffer, DWORD size)
{
    load();
    setting_t *s = find_setting(subgroup, setting);
    if (!s) return ERROR_FILE_NOT_FOUND;
    set_blob(&s->units, buffer, size);
    return save(OK);
}

/* Possible values of a discrete setting, by index */

static possible_t *find_possible(const unsigned char *subgroup, const unsigned char *setting, DWORD index, int create)
{
    setting_t *s = find_setting(subgroup, setting);
    if (!s || index >= MAX_POSSIBLE) return NULL;
    if (create) s->possible[index].used = 1;
    return s->possible[index].used ? &s->possible[index] : NULL;
}

DWORD PowerCreatePossibleSetting(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD index)
{ load(); return save(find_possible(subgroup, setting, index, 1) ? OK : ERROR_FILE_NOT_FOUND); }

DWORD PowerReadPossibleFriendlyName(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD index, unsigned char *buffer, DWORD *size)
{
    load();
    possible_t *p = find_possible(subgroup, setting, index, 0);
    return p ? get_blob(&p->name, buffer, size) : ERROR_FILE_NOT_FOUND;
}

DWORD PowerWritePossibleFriendlyName(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD index, const unsigned char *buffer, DWORD size)
{
    load();
    possible_t *p = find_possible(subgroup, setting, index, 0);
    if (!p) return ERROR_FILE_NOT_FOUND;
    set_blob(&p->name, buffer, size);
    return save(OK);
}

DWORD PowerReadPossibleValue(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD *type, DWORD index, unsigned char *buffer, DWORD *size)
{
    load();
    possible_t *p = find_possible(subgroup, setting, index, 0);
    if (!p) return ERROR_FILE_NOT_FOUND;
    *type = p->type;
    return get_blob(&p->value, buffer, size);
}

DWORD PowerWritePossibleValue(void *root, const unsigned char *subgroup, const unsigned char *setting, DWORD type, DWORD index, const unsigned char *buffer, DWORD size)
{
    load();
    possible_t *p = find_possible(subgroup, setting, index, 0);
    if (!p) return ERROR_FILE_NOT_FOUND;
    p->type = type;
    set_blob(&p->value, buffer, size);
    return save(OK);
}

/* The machine: sleep states from /sys/power/state, power supplies from the folder named by
   POWER_SUPPLY_PATH or /sys/class/power_supply. */

static int read_line(const char *dir, const char *entry, const char *file, char *line, size_t size)
{
    char path[1024];
    snprintf(path, sizeof path, "%s/%s/%s", dir, entry, file);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int ok = fgets(line, (int)size, f) != NULL;
    fclose(f);
    line[strcspn(line, "\n")] = 0;
    return ok;
}

static int sleep_state(const char *state)
{
    char line[256] = "";
    return read_line("/sys", "power", "state", line, sizeof line) && strstr(line, state) != NULL;
}

typedef struct { int mains, online, battery, charging, discharging; DWORD capacity; } supply_t;

static supply_t supplies(void)
{
    supply_t s = { 0 };
    const char *dir = getenv("POWER_SUPPLY_PATH");
    if (!dir) dir = "/sys/class/power_supply";
    DIR *d = opendir(dir);
    struct dirent *e;
    char line[256];
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.' || !read_line(dir, e->d_name, "type", line, sizeof line)) continue;
        if (!strcmp(line, "Battery")) {
            s.battery = 1;
            if (read_line(dir, e->d_name, "status", line, sizeof line)) {
                s.charging = !strcmp(line, "Charging");
                s.discharging = !strcmp(line, "Discharging");
            }
            if (read_line(dir, e->d_name, "capacity", line, sizeof line)) s.capacity = (DWORD)atoi(line);
        } else {
            s.mains = 1;
            if (read_line(dir, e->d_name, "online", line, sizeof line) && atoi(line)) s.online = 1;
        }
    }
    if (d) closedir(d);
    return s;
}

#pragma pack(push, 1)
typedef struct {
    unsigned char PowerButtonPresent, SleepButtonPresent, LidPresent, SystemS1, SystemS2, SystemS3, SystemS4, SystemS5,
        HiberFilePresent, FullWake, VideoDimPresent, ApmPresent, UpsPresent, ThermalControl, ProcessorThrottle,
        ProcessorMinThrottle, ProcessorMaxThrottle, FastSystemS4, spare2[3], DiskSpinDown, spare3[8],
        SystemBatteriesPresent, BatteriesAreShortTerm;
    DWORD BatteryScale[3][2];
    int AcOnLineWake, SoftLidWake, RtcWake, MinDeviceWakeState, DefaultLowLatencyWake;
} SYSTEM_POWER_CAPABILITIES;
#pragma pack(pop)

unsigned char GetPwrCapabilities(SYSTEM_POWER_CAPABILITIES *c)
{
    supply_t s = supplies();
    memset(c, 0, sizeof *c);
    c->PowerButtonPresent = c->SleepButtonPresent = c->SystemS5 = 1;
    c->SystemS3 = (unsigned char)sleep_state("mem");
    c->SystemS4 = c->HiberFilePresent = (unsigned char)sleep_state("disk");
    c->LidPresent = c->SystemBatteriesPresent = (unsigned char)s.battery;
    return 1;
}

unsigned char IsPwrHibernateAllowed(void)
{
    return (unsigned char)sleep_state("disk");
}

/* PlatformRoleDesktop, or PlatformRoleMobile with a battery. */
int PowerDeterminePlatformRole(void)
{
    return supplies().battery ? 2 : 1;
}

typedef struct {
    unsigned char AcOnLine, BatteryPresent, Charging, Discharging, Spare1[3], Tag;
    DWORD MaxCapacity, RemainingCapacity, Rate, EstimatedTime, DefaultAlert1, DefaultAlert2;
} SYSTEM_BATTERY_STATE;

/* Answers SystemBatteryState (5) only; capacities are in percent. Without a mains supply the
   machine is on mains unless its battery discharges. */
DWORD CallNtPowerInformation(int level, void *input, DWORD input_size, SYSTEM_BATTERY_STATE *output, DWORD output_size)
{
    if (level != 5) return 0xC000000D;
    if (output_size < sizeof *output) return 0xC0000023;
    supply_t s = supplies();
    memset(output, 0, sizeof *output);
    output->AcOnLine = (unsigned char)(s.mains ? s.online : !s.discharging);
    output->BatteryPresent = (unsigned char)s.battery;
    output->Charging = (unsigned char)s.charging;
    output->Discharging = (unsigned char)s.discharging;
    output->MaxCapacity = s.battery ? 100 : 0;
    output->RemainingCapacity = s.capacity;
    return 0;
}
