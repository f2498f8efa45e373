/*
 * Stand-in for the two Win32 calls ResourceLoader makes to read its string table: kernel32's
 * LoadLibraryEx (as a data file) and FreeLibrary, and User32's LoadString. It reads the string
 * table (RT_STRING) of a real PE resource DLL. Mono sends the imports here through the dllmap in
 * C3DCzechSubassembly.dll.config.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned char *data; size_t size; } Module;

static uint32_t u16(const Module *m, size_t at) { return at + 2 <= m->size ? m->data[at] | m->data[at + 1] << 8 : 0; }
static uint32_t u32(const Module *m, size_t at) { return at + 4 <= m->size ? u16(m, at) | u16(m, at + 2) << 16 : 0; }

/* Loads the file as data; a backslash in the path counts as a separator. 0 and errno on failure. */
void *LoadLibraryEx(const char *fileName, void *file, uint32_t flags)
{
    char *path = strdup(fileName);
    for (char *c = path; *c; c++)
        if (*c == '\\') *c = '/';
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return 0;
    Module *m = calloc(1, sizeof(Module));
    fseek(f, 0, SEEK_END);
    m->size = (size_t)ftell(f);
    fseek(f, 0, SEEK_SET);
    m->data = malloc(m->size ? m->size : 1);
    if (fread(m->data, 1, m->size, f) != m->size || m->size < 64 || m->data[0] != 'M' || m->data[1] != 'Z') {
        fclose(f);
        free(m->data);
        free(m);
        errno = 193; /* not a valid image */
        return 0;
    }
    fclose(f);
    return m;
}

int FreeLibrary(void *module)
{
    Module *m = module;
    if (!m) return 0;
    free(m->data);
    free(m);
    return 1;
}

/* The file offset of a relative virtual address, through the section table; 0 when none holds it. */
static size_t rva_to_offset(const Module *m, uint32_t rva)
{
    size_t pe = u32(m, 0x3C), sections = pe + 24 + u16(m, pe + 20);
    for (uint32_t i = 0; i < u16(m, pe + 6); i++) {
        size_t s = sections + 40 * i;
        uint32_t va = u32(m, s + 12), vsize = u32(m, s + 8), raw = u32(m, s + 20);
        if (rva >= va && rva < va + (vsize ? vsize : u32(m, s + 16)))
            return raw + (rva - va);
    }
    return 0;
}

/* The entry of a resource directory with the given id (or the first entry when id is 0). */
static uint32_t find_entry(const Module *m, size_t dir, uint32_t id)
{
    uint32_t named = u16(m, dir + 12), ids = u16(m, dir + 14);
    for (uint32_t i = 0; i < named + ids; i++) {
        size_t e = dir + 16 + 8 * i;
        if (id == 0 || u32(m, e) == id)
            return u32(m, e + 4);
    }
    return 0;
}

/* Copies string uID into buffer (at most bufferMax - 1 characters and a zero); its length, 0 when absent. */
int LoadString(void *instance, int uID, char *buffer, int bufferMax)
{
    const Module *m = instance;
    if (!m || bufferMax <= 0) return 0;
    buffer[0] = 0;
    size_t pe = u32(m, 0x3C);
    size_t opt = pe + 24;
    size_t dirs = opt + (u16(m, opt) == 0x20b ? 112 : 96);
    size_t root = rva_to_offset(m, u32(m, dirs + 2 * 8));
    if (!root) return 0;
    uint32_t type = find_entry(m, root, 6 /* RT_STRING */);
    if (!(type & 0x80000000)) return 0;
    uint32_t block = find_entry(m, root + (type & 0x7FFFFFFF), ((uint32_t)uID >> 4) + 1);
    if (!(block & 0x80000000)) return 0;
    uint32_t lang = find_entry(m, root + (block & 0x7FFFFFFF), 0);
    if (!lang || (lang & 0x80000000)) return 0;
    size_t at = rva_to_offset(m, u32(m, root + lang));
    for (int i = 0; i < (uID & 15); i++)
        at += 2 + 2 * u16(m, at);
    uint32_t length = u16(m, at);
    int out = 0;
    for (uint32_t i = 0; i < length; i++) {
        uint32_t c = u16(m, at + 2 + 2 * i);
        char utf8[3];
        int n = c < 0x80 ? (utf8[0] = (char)c, 1)
              : c < 0x800 ? (utf8[0] = (char)(0xC0 | c >> 6), utf8[1] = (char)(0x80 | (c & 0x3F)), 2)
              : (utf8[0] = (char)(0xE0 | c >> 12), utf8[1] = (char)(0x80 | (c >> 6 & 0x3F)), utf8[2] = (char)(0x80 | (c & 0x3F)), 3);
        if (out + n > bufferMax - 1) break;
        memcpy(buffer + out, utf8, (size_t)n);
        out += n;
    }
    buffer[out] = 0;
    return out;
}
