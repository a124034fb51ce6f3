/*
 * Stand-in for the Windows DLL functions that Program.exe calls through DllImport, for Mono on
 * Linux (kernel32, user32, gdi32, uxtheme, dwmapi, comctl32, oleaut32, cabinet, mfplay).
 * src/App.config (Program.exe.config) maps each DLL name to this library; the build compiles it
 * with gcc next to Program.exe. Mono looks the entry points up by their plain names and reads
 * errno as Marshal.GetLastWin32Error(), so errno carries the Windows error code.
 *
 * What it does:
 * - console attach: succeeds when standard output is usable;
 * - RtlMoveMemory (CopyMemory): copies;
 * - the resource loader (LoadLibraryEx as data file, EnumResourceTypes/Names/Languages,
 *   FindResourceEx, LoadResource, LockResource, SizeofResource, FreeLibrary): maps the PE file's
 *   sections in memory and answers from its resource directory, as Windows does;
 * - the resource update (BeginUpdateResource, UpdateResource, EndUpdateResource): keeps the file's
 *   resources, replaces, adds and removes them, and writes a new resource directory back, in the
 *   resource section when it fits in that section's address range (moving the file data after it
 *   on), otherwise in a new last section named .rsrc (the old one's name is cleared), with the
 *   headers made to agree;
 * - window rectangles (GetClientRect, GetWindowRect, ClientToScreen) from the X11 windows behind
 *   Mono's window handles;
 * - no GDI renderer, dialog manager, type-library loader, media device or compression API exists
 *   here: those calls fail plainly (no device context, -1 from the dialog box, an
 *   HRESULT failure, FALSE); messages to native window procedures answer 0, and theming and
 *   redraw calls are no-ops that report success;
 * - fonts (CreateFont, GetTextMetrics, GetTextExtentPoint32) are cells that measure text, each
 *   character half as wide as the font is high; DrawText draws nothing.
 */
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_NOT_SUPPORTED 50
#define ERROR_CALL_NOT_IMPLEMENTED 120
#define ERROR_BAD_EXE_FORMAT 193
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_CLASS_DOES_NOT_EXIST 1411
#define ERROR_RESOURCE_DATA_NOT_FOUND 1812
#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define ERROR_RESOURCE_NAME_NOT_FOUND 1814
#define ERROR_RESOURCE_LANG_NOT_FOUND 1815
#define ERROR_RESOURCE_ENUM_USER_STOP 15106
#define E_NOTIMPL ((int)0x80004001)

/* ---- kernel32: console ---- */

BOOL AttachConsole(int processId)
{
	if (fcntl(1, F_GETFD) != -1)
		return 1;
	errno = ERROR_INVALID_HANDLE;
	return 0;
}

BOOL AllocConsole(void)
{
	if (fcntl(1, F_GETFD) != -1)
		return 1;
	errno = ERROR_NOT_SUPPORTED;
	return 0;
}

/* ---- kernel32: resources of a PE file loaded as data ---- */

typedef struct {
	uint8_t *image;      /* the sections at their virtual addresses */
	uint32_t size;       /* SizeOfImage */
	uint32_t rsrc;       /* RVA of the resource directory, 0 when there is none */
	uint32_t rsrcSize;
} Module;

static uint16_t u16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t u32(const uint8_t *p) { return (uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24; }

static char *utf8_path(const WCHAR *path)
{
	size_t n = 0, i, o = 0;
	while (path[n]) n++;
	char *s = malloc(n * 3 + 1);
	if (!s) return NULL;
	for (i = 0; i < n; i++) {
		uint32_t c = path[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && path[i + 1] >= 0xDC00 && path[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (path[++i] - 0xDC00);
		if (c < 0x80) s[o++] = (char)c;
		else if (c < 0x800) { s[o++] = (char)(0xC0 | c >> 6); s[o++] = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { s[o++] = (char)(0xE0 | c >> 12); s[o++] = (char)(0x80 | (c >> 6 & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
		else { s[o++] = (char)(0xF0 | c >> 18); s[o++] = (char)(0x80 | (c >> 12 & 0x3F)); s[o++] = (char)(0x80 | (c >> 6 & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
	}
	s[o] = 0;
	return s;
}

static uint8_t *read_file(const char *path, size_t *length)
{
	FILE *f = fopen(path, "rb");
	uint8_t *data;
	long n;
	if (!f) {
		errno = errno == ENOENT || errno == ENOTDIR ? ERROR_FILE_NOT_FOUND : ERROR_ACCESS_DENIED;
		return NULL;
	}
	if (fseek(f, 0, SEEK_END) != 0 || (n = ftell(f)) < 0 || fseek(f, 0, SEEK_SET) != 0) {
		fclose(f);
		errno = ERROR_ACCESS_DENIED;
		return NULL;
	}
	data = malloc(n ? (size_t)n : 1);
	if (!data || fread(data, 1, (size_t)n, f) != (size_t)n) {
		free(data);
		fclose(f);
		errno = data ? ERROR_ACCESS_DENIED : ERROR_NOT_ENOUGH_MEMORY;
		return NULL;
	}
	fclose(f);
	*length = (size_t)n;
	return data;
}

/* Lays the headers and sections out at their virtual addresses, as the loader maps an image. */
static Module *map_image(const uint8_t *file, size_t length)
{
	uint32_t pe, opt, count, sizeOfImage, sizeOfHeaders, dirs, dirCount, i;
	uint16_t magic;
	Module *m;
	if (length < 64 || file[0] != 'M' || file[1] != 'Z') return NULL;
	pe = u32(file + 60);
	if ((uint64_t)pe + 24 > length || memcmp(file + pe, "PE\0\0", 4) != 0) return NULL;
	count = u16(file + pe + 6);
	opt = pe + 24;
	if ((uint64_t)opt + u16(file + pe + 20) + (uint64_t)count * 40 > length || u16(file + pe + 20) < 96) return NULL;
	magic = u16(file + opt);
	if (magic == 0x10b) { dirCount = u32(file + opt + 92); dirs = opt + 96; }
	else if (magic == 0x20b) { dirCount = u32(file + opt + 108); dirs = opt + 112; }
	else return NULL;
	sizeOfImage = u32(file + opt + 56);
	sizeOfHeaders = u32(file + opt + 60);
	if (sizeOfImage == 0 || sizeOfImage > 0x40000000) return NULL;
	m = calloc(1, sizeof(Module));
	if (!m || !(m->image = calloc(1, sizeOfImage))) {
		free(m);
		errno = ERROR_NOT_ENOUGH_MEMORY;
		return NULL;
	}
	m->size = sizeOfImage;
	memcpy(m->image, file, sizeOfHeaders < length ? (sizeOfHeaders < sizeOfImage ? sizeOfHeaders : sizeOfImage) : (length < sizeOfImage ? length : sizeOfImage));
	for (i = 0; i < count; i++) {
		const uint8_t *s = file + opt + u16(file + pe + 20) + i * 40;
		uint64_t va = u32(s + 12), raw = u32(s + 16), ptr = u32(s + 20);
		if (ptr >= length || va >= sizeOfImage) continue;
		if (ptr + raw > length) raw = length - ptr;
		if (va + raw > sizeOfImage) raw = sizeOfImage - va;
		memcpy(m->image + va, file + ptr, (size_t)raw);
	}
	if (dirCount > 2 && (uint64_t)dirs + 24 <= length) {
		uint32_t rva = u32(file + dirs + 16), size = u32(file + dirs + 20);
		if (rva && rva < sizeOfImage) {
			m->rsrc = rva;
			m->rsrcSize = size && size <= sizeOfImage - rva ? size : sizeOfImage - rva;
		}
	}
	return m;
}

void *LoadLibraryEx(const WCHAR *fileName, void *file, uint32_t flags)
{
	size_t length;
	uint8_t *data;
	Module *m;
	char *path = fileName ? utf8_path(fileName) : NULL;
	if (!path) {
		errno = fileName ? ERROR_NOT_ENOUGH_MEMORY : ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	data = read_file(path, &length);
	free(path);
	if (!data) return NULL;
	m = map_image(data, length);
	free(data);
	if (!m && errno != ERROR_NOT_ENOUGH_MEMORY) errno = ERROR_BAD_EXE_FORMAT;
	return m;
}

BOOL FreeLibrary(void *module)
{
	Module *m = module;
	if (!m) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	free(m->image);
	free(m);
	return 1;
}

/* A directory of the resource tree at an offset from the start of the resource section. */
static const uint8_t *directory(Module *m, uint32_t offset, uint32_t *entries)
{
	if (!m->rsrc || offset > m->rsrcSize || m->rsrcSize - offset < 16) return NULL;
	const uint8_t *d = m->image + m->rsrc + offset;
	uint32_t n = (uint32_t)u16(d + 12) + u16(d + 14);
	if ((m->rsrcSize - offset - 16) / 8 < n) n = (m->rsrcSize - offset - 16) / 8;
	*entries = n;
	return d;
}

static int is_int_resource(const void *id) { return (uintptr_t)id <= 0xFFFF; }

/* The name of an entry as the enumeration passes it: an ordinal, or a new zero-terminated copy. */
static void *entry_name(Module *m, const uint8_t *entry, int *allocated)
{
	uint32_t name = u32(entry), offset = name & 0x7FFFFFFF;
	*allocated = 0;
	if (!(name & 0x80000000)) return (void *)(uintptr_t)(name & 0xFFFF);
	if (offset > m->rsrcSize || m->rsrcSize - offset < 2) return NULL;
	const uint8_t *s = m->image + m->rsrc + offset;
	uint32_t length = u16(s);
	if ((m->rsrcSize - offset - 2) / 2 < length) length = (m->rsrcSize - offset - 2) / 2;
	WCHAR *copy = malloc((length + 1) * sizeof(WCHAR));
	if (!copy) return NULL;
	memcpy(copy, s + 2, length * sizeof(WCHAR));
	copy[length] = 0;
	*allocated = 1;
	return copy;
}

static WCHAR upper(WCHAR c) { return c >= 'a' && c <= 'z' ? (WCHAR)(c - 32) : c; }

/* Names are compared without case, and "#123" stands for the ordinal 123, as in Windows. */
static int entry_matches(Module *m, const uint8_t *entry, const void *id)
{
	uint32_t name = u32(entry), offset = name & 0x7FFFFFFF, i;
	const WCHAR *key = id;
	if (!is_int_resource(id) && key[0] == '#') {
		uint32_t value = 0;
		for (i = 1; key[i] >= '0' && key[i] <= '9'; i++) value = value * 10 + (key[i] - '0');
		if (key[i] == 0 && i > 1) id = (const void *)(uintptr_t)(value & 0xFFFF);
	}
	if (is_int_resource(id)) return !(name & 0x80000000) && (name & 0xFFFF) == (uintptr_t)id;
	if (!(name & 0x80000000) || offset > m->rsrcSize || m->rsrcSize - offset < 2) return 0;
	const uint8_t *s = m->image + m->rsrc + offset;
	uint32_t length = u16(s);
	if ((m->rsrcSize - offset - 2) / 2 < length) return 0;
	for (i = 0; i < length; i++)
		if (key[i] == 0 || upper(key[i]) != upper(u16(s + 2 + i * 2))) return 0;
	return key[length] == 0;
}

static const uint8_t *subdirectory(Module *m, const uint8_t *entry, uint32_t *entries)
{
	uint32_t target = u32(entry + 4);
	return target & 0x80000000 ? directory(m, target & 0x7FFFFFFF, entries) : NULL;
}

static const uint8_t *find_entry(Module *m, const uint8_t *dir, uint32_t entries, const void *id)
{
	uint32_t i;
	for (i = 0; i < entries; i++)
		if (entry_matches(m, dir + 16 + i * 8, id)) return dir + 16 + i * 8;
	return NULL;
}

/* The directory of a type's names, or of a name's languages (name != NULL). */
static const uint8_t *lookup(Module *m, const void *type, const void *name, uint32_t *entries)
{
	const uint8_t *dir, *entry;
	if (!m) { errno = ERROR_INVALID_HANDLE; return NULL; }
	if (!(dir = directory(m, 0, entries))) { errno = ERROR_RESOURCE_DATA_NOT_FOUND; return NULL; }
	if (!(entry = find_entry(m, dir, *entries, type)) || !(dir = subdirectory(m, entry, entries))) {
		errno = ERROR_RESOURCE_TYPE_NOT_FOUND;
		return NULL;
	}
	if (!name) return dir;
	if (!(entry = find_entry(m, dir, *entries, name)) || !(dir = subdirectory(m, entry, entries))) {
		errno = ERROR_RESOURCE_NAME_NOT_FOUND;
		return NULL;
	}
	return dir;
}

typedef BOOL (*EnumTypeProc)(void *module, void *type, intptr_t param);
typedef BOOL (*EnumNameProc)(void *module, const void *type, void *name, intptr_t param);
typedef BOOL (*EnumLanguageProc)(void *module, const void *type, const void *name, uint16_t language, intptr_t param);

BOOL EnumResourceTypes(void *module, EnumTypeProc callback, intptr_t param)
{
	Module *m = module;
	uint32_t entries, i;
	const uint8_t *dir;
	if (!m) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (!(dir = directory(m, 0, &entries))) { errno = ERROR_RESOURCE_DATA_NOT_FOUND; return 0; }
	for (i = 0; i < entries; i++) {
		int allocated;
		void *type = entry_name(m, dir + 16 + i * 8, &allocated);
		BOOL go = callback(module, type, param);
		if (allocated) free(type);
		if (!go) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
	}
	return 1;
}

BOOL EnumResourceNames(void *module, const void *type, EnumNameProc callback, intptr_t param)
{
	uint32_t entries, i;
	const uint8_t *dir = lookup(module, type, NULL, &entries);
	if (!dir) return 0;
	for (i = 0; i < entries; i++) {
		int allocated;
		void *name = entry_name(module, dir + 16 + i * 8, &allocated);
		BOOL go = callback(module, type, name, param);
		if (allocated) free(name);
		if (!go) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
	}
	return 1;
}

BOOL EnumResourceLanguages(void *module, const void *type, const void *name, EnumLanguageProc callback, intptr_t param)
{
	uint32_t entries, i;
	const uint8_t *dir = lookup(module, type, name, &entries);
	if (!dir) return 0;
	for (i = 0; i < entries; i++) {
		if (u32(dir + 16 + i * 8) & 0x80000000) continue;
		if (!callback(module, type, name, u16(dir + 16 + i * 8), param)) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
	}
	return 1;
}

/* The data entry (HRSRC) of the language asked for; failing that, as Windows falls back, the
   neutral sublanguage of its primary language, the neutral language, US English, then the first. */
void *FindResourceEx(void *module, const void *type, const void *name, uint16_t language)
{
	Module *m = module;
	uint32_t entries, i, k;
	uint16_t tries[4] = { language, (uint16_t)(language & 0x3FF), 0, 0x409 };
	const uint8_t *dir = lookup(m, type, name, &entries), *entry = NULL;
	if (!dir) return NULL;
	for (k = 0; k < 4 && !entry; k++)
		entry = find_entry(m, dir, entries, (const void *)(uintptr_t)tries[k]);
	for (i = 0; i < entries && !entry; i++)
		if (!(u32(dir + 20 + i * 8) & 0x80000000)) entry = dir + 16 + i * 8;
	if (entry) {
		uint32_t offset = u32(entry + 4);
		if (!(offset & 0x80000000) && offset <= m->rsrcSize && m->rsrcSize - offset >= 16)
			return m->image + m->rsrc + offset;
	}
	errno = ERROR_RESOURCE_LANG_NOT_FOUND;
	return NULL;
}

void *LoadResource(void *module, void *resource)
{
	Module *m = module;
	const uint8_t *entry = resource;
	if (!m || !entry) { errno = ERROR_INVALID_HANDLE; return NULL; }
	uint32_t rva = u32(entry), size = u32(entry + 4);
	if (rva > m->size || m->size - rva < size) { errno = ERROR_RESOURCE_DATA_NOT_FOUND; return NULL; }
	return m->image + rva;
}

void *LockResource(void *data)
{
	return data;
}

uint32_t SizeofResource(void *module, void *resource)
{
	if (!module || !resource) { errno = ERROR_INVALID_HANDLE; return 0; }
	return u32((const uint8_t *)resource + 4);
}

void RtlMoveMemory(void *destination, const void *source, uint32_t length)
{
	memmove(destination, source, length);
}

/* ---- kernel32: updating the resources of a PE file ---- */

typedef struct { uint16_t id; WCHAR *name; } Key;   /* name is NULL for an ordinal */
typedef struct { Key type, name; uint16_t language; uint8_t *data; uint32_t size; } Item;
typedef struct { char *path; Item *items; size_t count, capacity; } Update;

static void p16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void p32(uint8_t *p, uint32_t v) { p16(p, v); p16(p + 2, v >> 16); }
static uint32_t align(uint32_t value, uint32_t to) { return to ? (value + to - 1) / to * to : value; }
static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static Key key_of(const void *id)
{
	Key key = { 0, NULL };
	if (is_int_resource(id)) key.id = (uint16_t)(uintptr_t)id;
	else key.name = (WCHAR *)id;
	return key;
}

/* The order of a resource directory: named entries first, by their UTF-16 code units, then ordinals. */
static int key_compare(const Key *a, const Key *b)
{
	size_t i;
	if (!a->name || !b->name) return a->name ? -1 : b->name ? 1 : (int)a->id - (int)b->id;
	for (i = 0; a->name[i] && a->name[i] == b->name[i]; i++) ;
	return (int)a->name[i] - (int)b->name[i];
}

static int item_compare(const void *x, const void *y)
{
	const Item *a = x, *b = y;
	int c = key_compare(&a->type, &b->type);
	if (!c) c = key_compare(&a->name, &b->name);
	return c ? c : (int)a->language - (int)b->language;
}

static void free_update(Update *u)
{
	size_t i;
	for (i = 0; i < u->count; i++) {
		free(u->items[i].type.name);
		free(u->items[i].name.name);
		free(u->items[i].data);
	}
	free(u->items);
	free(u->path);
	free(u);
}

/* Replaces the item of that type, name and language, adds it when missing, removes it when data is NULL. */
BOOL UpdateResource(void *update, const void *type, const void *name, uint16_t language, const void *data, uint32_t size)
{
	Update *u = update;
	Key t = key_of(type), n = key_of(name);
	Item *item;
	uint8_t *copy;
	size_t i;
	if (!u) { errno = ERROR_INVALID_HANDLE; return 0; }
	for (i = 0; i < u->count; i++)
		if (!key_compare(&u->items[i].type, &t) && !key_compare(&u->items[i].name, &n) && u->items[i].language == language) break;
	if (!data) {
		if (i < u->count) {
			free(u->items[i].type.name);
			free(u->items[i].name.name);
			free(u->items[i].data);
			u->items[i] = u->items[--u->count];
		}
		return 1;
	}
	if (!(copy = malloc(size ? size : 1))) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
	memcpy(copy, data, size);
	if (i == u->count) {
		if (u->count == u->capacity) {
			Item *items = realloc(u->items, (u->capacity * 2 + 16) * sizeof(Item));
			if (!items) { free(copy); errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
			u->items = items;
			u->capacity = u->capacity * 2 + 16;
		}
		item = &u->items[u->count];
		memset(item, 0, sizeof *item);
		item->type.id = t.id;
		item->name.id = n.id;
		if ((t.name && !(item->type.name = malloc((wlen(t.name) + 1) * sizeof(WCHAR))))
			|| (n.name && !(item->name.name = malloc((wlen(n.name) + 1) * sizeof(WCHAR))))) {
			free(item->type.name);
			free(copy);
			errno = ERROR_NOT_ENOUGH_MEMORY;
			return 0;
		}
		if (t.name) memcpy(item->type.name, t.name, (wlen(t.name) + 1) * sizeof(WCHAR));
		if (n.name) memcpy(item->name.name, n.name, (wlen(n.name) + 1) * sizeof(WCHAR));
		item->language = language;
		u->count++;
	}
	free(u->items[i].data);
	u->items[i].data = copy;
	u->items[i].size = size;
	return 1;
}

/* Keeps the file's name and, unless they are to be deleted, its resources. */
void *BeginUpdateResource(const WCHAR *fileName, BOOL deleteExisting)
{
	Update *u = calloc(1, sizeof(Update));
	uint32_t types, names, languages, i, j, k;
	const uint8_t *root, *dir, *langs;
	uint8_t *file;
	size_t length;
	Module *m;
	if (!u || !fileName || !(u->path = utf8_path(fileName))) {
		if (u) free_update(u);
		errno = fileName ? ERROR_NOT_ENOUGH_MEMORY : ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	if (!(file = read_file(u->path, &length))) { free_update(u); return NULL; }
	m = map_image(file, length);
	free(file);
	if (!m) {
		if (errno != ERROR_NOT_ENOUGH_MEMORY) errno = ERROR_BAD_EXE_FORMAT;
		free_update(u);
		return NULL;
	}
	root = deleteExisting ? NULL : directory(m, 0, &types);
	for (i = 0; root && i < types; i++) {
		if (!(dir = subdirectory(m, root + 16 + i * 8, &names))) continue;
		for (j = 0; j < names; j++) {
			if (!(langs = subdirectory(m, dir + 16 + j * 8, &languages))) continue;
			for (k = 0; k < languages; k++) {
				const uint8_t *language = langs + 16 + k * 8, *entry;
				uint32_t offset = u32(language + 4), rva, size;
				int typeAllocated, nameAllocated;
				void *type, *name;
				BOOL ok;
				if (offset & 0x80000000 || offset > m->rsrcSize || m->rsrcSize - offset < 16) continue;
				entry = m->image + m->rsrc + offset;
				rva = u32(entry);
				size = u32(entry + 4);
				if (rva > m->size || m->size - rva < size) continue;
				type = entry_name(m, root + 16 + i * 8, &typeAllocated);
				name = entry_name(m, dir + 16 + j * 8, &nameAllocated);
				ok = UpdateResource(u, type, name, u16(language), m->image + rva, size);
				if (typeAllocated) free(type);
				if (nameAllocated) free(name);
				if (!ok) {
					FreeLibrary(m);
					free_update(u);
					return NULL;
				}
			}
		}
	}
	FreeLibrary(m);
	return u;
}

/* The resource directory as the PE format lays it out: the directories (types, then names, then
   languages), the name strings, the data entries, then the data, each piece 8-byte aligned. */
static uint8_t *build_resources(Update *u, uint32_t rva, uint32_t *length)
{
	size_t i, j, types = 0, names = 0, strings = 0;
	uint32_t entries, data, size, typeDir, nameDir, string, typeEntry = 0, nameEntry = 0, langEntry = 0;
	uint8_t *out;
	qsort(u->items, u->count, sizeof(Item), item_compare);
	for (i = 0; i < u->count; i++) {
		int newType = i == 0 || key_compare(&u->items[i].type, &u->items[i - 1].type);
		int newName = newType || key_compare(&u->items[i].name, &u->items[i - 1].name);
		if (newType) { types++; if (u->items[i].type.name) strings += 2 + 2 * wlen(u->items[i].type.name); }
		if (newName) { names++; if (u->items[i].name.name) strings += 2 + 2 * wlen(u->items[i].name.name); }
	}
	typeDir = 16 + 8 * (uint32_t)types;
	nameDir = typeDir + 16 * (uint32_t)types + 8 * (uint32_t)names;
	string = nameDir + 16 * (uint32_t)names + 8 * (uint32_t)u->count;
	entries = align(string + (uint32_t)strings, 8);
	data = size = entries + 16 * (uint32_t)u->count;
	for (i = 0; i < u->count; i++) size = align(size, 8) + u->items[i].size;
	if (!(out = calloc(1, size ? size : 1))) { errno = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
	for (i = 0; i < u->count; i++) {
		Item *item = &u->items[i];
		int newType = i == 0 || key_compare(&item->type, &item[-1].type);
		int newName = newType || key_compare(&item->name, &item[-1].name);
		uint8_t *entry;
		if (newType) {
			/* This type's directory: its named entries, its ordinal ones. */
			uint32_t named = 0, count = 0;
			for (j = i; j < u->count && !key_compare(&u->items[j].type, &item->type); j++)
				if (j == i || key_compare(&u->items[j].name, &u->items[j - 1].name)) {
					count++;
					named += u->items[j].name.name != NULL;
				}
			entry = out + 16 + 8 * typeEntry++;
			if (item->type.name) {
				p32(entry, 0x80000000 | string);
				p16(out + string, (uint32_t)wlen(item->type.name));
				memcpy(out + string + 2, item->type.name, 2 * wlen(item->type.name));
				string += 2 + 2 * (uint32_t)wlen(item->type.name);
				p16(out + 12, u16(out + 12) + 1);
			} else {
				p32(entry, item->type.id);
				p16(out + 14, u16(out + 14) + 1);
			}
			p32(entry + 4, 0x80000000 | typeDir);
			p16(out + typeDir + 12, named);
			p16(out + typeDir + 14, count - named);
			nameEntry = typeDir + 16;
			typeDir += 16 + 8 * count;
		}
		if (newName) {
			uint32_t count = 0;
			for (j = i; j < u->count && !key_compare(&u->items[j].type, &item->type) && !key_compare(&u->items[j].name, &item->name); j++)
				count++;
			entry = out + nameEntry;
			nameEntry += 8;
			if (item->name.name) {
				p32(entry, 0x80000000 | string);
				p16(out + string, (uint32_t)wlen(item->name.name));
				memcpy(out + string + 2, item->name.name, 2 * wlen(item->name.name));
				string += 2 + 2 * (uint32_t)wlen(item->name.name);
			} else {
				p32(entry, item->name.id);
			}
			p32(entry + 4, 0x80000000 | nameDir);
			p16(out + nameDir + 14, count);
			langEntry = nameDir + 16;
			nameDir += 16 + 8 * count;
		}
		p32(out + langEntry, item->language);
		p32(out + langEntry + 4, entries + 16 * (uint32_t)i);
		langEntry += 8;
		data = align(data, 8);
		p32(out + entries + 16 * i, rva + data);
		p32(out + entries + 16 * i + 4, item->size);
		memcpy(out + data, item->data, item->size);
		data += item->size;
	}
	*length = size;
	return out;
}

/* A PE file being rewritten: where its headers are. */
typedef struct { uint8_t *file; size_t length; uint32_t pe, opt, table, dirs, dirCount; } Image;

static uint8_t *section_header(Image *p, uint32_t i) { return p->file + p->table + i * 40; }
static uint32_t section_count(Image *p) { return u16(p->file + p->pe + 6); }

/* Inserts zeros at a file offset and moves what points at the file past it: section data, the
   COFF symbol table, the certificate table and the debug directory's data. */
static int insert_bytes(Image *p, uint32_t at, uint32_t count)
{
	uint32_t i, j, debug, debugSize;
	uint8_t *file = realloc(p->file, p->length + count);
	if (!file) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
	memmove(file + at + count, file + at, p->length - at);
	memset(file + at, 0, count);
	p->file = file;
	p->length += count;
	for (i = 0; i < section_count(p); i++) {
		uint8_t *s = section_header(p, i);
		if (u32(s + 16) && u32(s + 20) >= at) p32(s + 20, u32(s + 20) + count);
	}
	if (u32(file + p->pe + 12) >= at) p32(file + p->pe + 12, u32(file + p->pe + 12) + count);
	if (p->dirCount > 4 && u32(file + p->dirs + 32) >= at) p32(file + p->dirs + 32, u32(file + p->dirs + 32) + count);
	if (p->dirCount <= 6 || !(debug = u32(file + p->dirs + 48))) return 1;
	debugSize = u32(file + p->dirs + 52);
	for (i = 0; i < section_count(p); i++) {
		uint8_t *s = section_header(p, i);
		uint32_t va = u32(s + 12), raw = u32(s + 16), ptr = u32(s + 20);
		if (debug < va || debug - va >= raw) continue;
		for (j = 0; j + 28 <= debugSize && debug - va + j + 28 <= raw && (uint64_t)ptr + raw <= p->length; j += 28) {
			uint8_t *entry = file + ptr + (debug - va) + j;
			if (u32(entry + 24) >= at) p32(entry + 24, u32(entry + 24) + count);
		}
		break;
	}
	return 1;
}

/* The PE checksum: the file's 16-bit words summed with carries folded, the field itself left out, plus the length. */
static uint32_t pe_checksum(const uint8_t *file, size_t length, size_t field)
{
	uint64_t sum = 0;
	size_t i;
	for (i = 0; i < length; i += 2) {
		if (i == field || i == field + 2) continue;
		sum += i + 1 < length ? u16(file + i) : file[i];
		sum = (sum & 0xFFFF) + (sum >> 16);
	}
	return (uint32_t)((sum & 0xFFFF) + (sum >> 16) + length);
}

/* Writes the resources into the file: in its resource section when they fit in the section's
   address range (the last section may grow), or else in a new last section; the file data after
   the resources moves on as needed and the headers follow. */
static BOOL write_resources(Update *u)
{
	Image p = { 0 };
	uint32_t count, i, fileAlign, sectionAlign, headers, rsrc, size = 0, va = 0, top = 0, next = 0, rawEnd, ptr, oldRaw, newRaw;
	int index = -1;
	uint8_t *data, *s;
	BOOL ok;
	FILE *f;
	Module *m;
	if (!(p.file = read_file(u->path, &p.length))) return 0;
	if (!(m = map_image(p.file, p.length))) {
		free(p.file);
		if (errno != ERROR_NOT_ENOUGH_MEMORY) errno = ERROR_BAD_EXE_FORMAT;
		return 0;
	}
	FreeLibrary(m);
	p.pe = u32(p.file + 60);
	p.opt = p.pe + 24;
	p.table = p.opt + u16(p.file + p.pe + 20);
	p.dirCount = u32(p.file + p.opt + (u16(p.file + p.opt) == 0x20b ? 108 : 92));
	p.dirs = p.opt + (u16(p.file + p.opt) == 0x20b ? 112 : 96);
	count = section_count(&p);
	if (p.dirCount <= 2) {
		free(p.file);
		errno = ERROR_BAD_EXE_FORMAT;
		return 0;
	}
	sectionAlign = u32(p.file + p.opt + 32);
	fileAlign = u32(p.file + p.opt + 36);
	headers = u32(p.file + p.opt + 60);
	rsrc = u32(p.file + p.dirs + 16);
	for (i = 0; i < count; i++) {
		s = section_header(&p, i);
		uint32_t start = u32(s + 12), span = u32(s + 8) > u32(s + 16) ? u32(s + 8) : u32(s + 16);
		if (rsrc && start == rsrc && u32(s + 16)) index = (int)i;
		if (start + span > top) top = start + span;
	}
	for (i = 0; index >= 0 && i < count; i++) {
		uint32_t start = u32(section_header(&p, i) + 12);
		if (start > rsrc && (!next || start < next)) next = start;
	}
	if (!(data = build_resources(u, 0, &size))) { free(p.file); return 0; }
	free(data);
	if (index < 0 || (next && size > next - rsrc)) {
		/* A new section: its header needs room after the others, in headers that may grow. */
		uint32_t end = p.table + (count + 1) * 40, lowest = 0;
		int used = 0;
		for (i = p.table + count * 40; i < end && i < headers; i++)
			used |= p.file[i];
		for (i = 0; i < count; i++)
			if (!lowest || u32(section_header(&p, i) + 12) < lowest) lowest = u32(section_header(&p, i) + 12);
		if (used || end > headers) {
			if (used || align(end, fileAlign) > lowest || !insert_bytes(&p, headers, align(end, fileAlign) - headers)) {
				free(p.file);
				if (errno != ERROR_NOT_ENOUGH_MEMORY) errno = ERROR_NOT_SUPPORTED;
				return 0;
			}
			headers = align(end, fileAlign);
			p32(p.file + p.opt + 60, headers);
		}
		/* The old resource section keeps its place but not its name, so a tool that finds the
		   resources by section name reads the new one, as the data directory does. */
		if (index >= 0) memset(section_header(&p, (uint32_t)index), 0, 8);
		index = (int)count;
		p16(p.file + p.pe + 6, count + 1);
		s = section_header(&p, count);
		memset(s, 0, 40);
		memcpy(s, ".rsrc", 5);
		p32(s + 12, align(top, sectionAlign));
		p32(s + 36, 0x40000040);
		rawEnd = headers;
		for (i = 0; i < count; i++) {
			uint8_t *other = section_header(&p, i);
			if (u32(other + 16) && u32(other + 20) + u32(other + 16) > rawEnd) rawEnd = u32(other + 20) + u32(other + 16);
		}
		if (rawEnd > p.length) rawEnd = (uint32_t)p.length;
		p32(s + 20, align(rawEnd, fileAlign));
		if (!insert_bytes(&p, rawEnd, align(rawEnd, fileAlign) - rawEnd)) { free(p.file); return 0; }
	}
	s = section_header(&p, (uint32_t)index);
	va = u32(s + 12);
	ptr = u32(s + 20);
	oldRaw = u32(s + 16);
	newRaw = align(size, fileAlign) > oldRaw ? align(size, fileAlign) : oldRaw;
	if (newRaw > oldRaw && !insert_bytes(&p, ptr + oldRaw, newRaw - oldRaw)) { free(p.file); return 0; }
	if (!(data = build_resources(u, va, &size))) { free(p.file); return 0; }
	s = section_header(&p, (uint32_t)index);
	memset(p.file + ptr, 0, newRaw);
	memcpy(p.file + ptr, data, size);
	free(data);
	p32(s + 8, size);
	p32(s + 16, newRaw);
	p32(p.file + p.dirs + 16, va);
	p32(p.file + p.dirs + 20, size);
	p32(p.file + p.opt + 8, u32(p.file + p.opt + 8) + newRaw - oldRaw);
	if (align(va + size, sectionAlign) > u32(p.file + p.opt + 56)) p32(p.file + p.opt + 56, align(va + size, sectionAlign));
	if (u32(p.file + p.opt + 64)) p32(p.file + p.opt + 64, pe_checksum(p.file, p.length, p.opt + 64));
	f = fopen(u->path, "wb");
	ok = f && fwrite(p.file, 1, p.length, f) == p.length;
	if (f && fclose(f) != 0) ok = 0;
	free(p.file);
	if (!ok) errno = ERROR_ACCESS_DENIED;
	return ok;
}

BOOL EndUpdateResource(void *update, BOOL discard)
{
	Update *u = update;
	BOOL ok = 1;
	if (!u) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (!discard) ok = write_resources(u);
	free_update(u);
	return ok;
}

/* ---- user32: window rectangles from the X11 windows behind Mono's handles ---- */

/* Mono's handle is the X window of the client area; its parent is the whole window with the
   non-client area. Xlib is opened at run time, with its own connection to the display. */
typedef unsigned long XWindow;
static struct {
	void *display;
	int failed;
	void *(*OpenDisplay)(const char *);
	int (*GetGeometry)(void *, XWindow, XWindow *, int *, int *, unsigned *, unsigned *, unsigned *, unsigned *);
	int (*TranslateCoordinates)(void *, XWindow, XWindow, int, int, int *, int *, XWindow *);
	int (*QueryTree)(void *, XWindow, XWindow *, XWindow *, XWindow **, unsigned *);
	int (*Free)(void *);
	int (*Sync)(void *, int);
	void *(*SetErrorHandler)(void *);
} x;
static int x_error;

static int on_x_error(void *display, void *event) { x_error = 1; return 0; }

static int x_open(void)
{
	void *lib;
	if (x.display || x.failed) return x.display != NULL;
	x.failed = 1;
	if (!(lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL))) return 0;
	*(void **)&x.OpenDisplay = dlsym(lib, "XOpenDisplay");
	*(void **)&x.GetGeometry = dlsym(lib, "XGetGeometry");
	*(void **)&x.TranslateCoordinates = dlsym(lib, "XTranslateCoordinates");
	*(void **)&x.QueryTree = dlsym(lib, "XQueryTree");
	*(void **)&x.Free = dlsym(lib, "XFree");
	*(void **)&x.Sync = dlsym(lib, "XSync");
	*(void **)&x.SetErrorHandler = dlsym(lib, "XSetErrorHandler");
	if (!x.OpenDisplay || !x.GetGeometry || !x.TranslateCoordinates || !x.QueryTree || !x.Free || !x.Sync || !x.SetErrorHandler) return 0;
	x.display = x.OpenDisplay(NULL);
	x.failed = x.display == NULL;
	return x.display != NULL;
}

/* The window's size and its origin on the screen; whole selects the parent (non-client) window. */
static int x_window(void *hwnd, int whole, RECT *rect)
{
	XWindow window = (XWindow)(uintptr_t)hwnd, root, parent, child, *children = NULL;
	unsigned width, height, border, depth, count;
	int gx, gy, sx = 0, sy = 0, ok = 0;
	void *previous;
	if (!hwnd || !x_open()) { errno = ERROR_INVALID_WINDOW_HANDLE; return 0; }
	previous = x.SetErrorHandler((void *)on_x_error);
	x_error = 0;
	if (whole && x.QueryTree(x.display, window, &root, &parent, &children, &count)) {
		if (children) x.Free(children);
		if (parent != root) window = parent;
	}
	if (x.GetGeometry(x.display, window, &root, &gx, &gy, &width, &height, &border, &depth)
		&& x.TranslateCoordinates(x.display, window, root, 0, 0, &sx, &sy, &child))
		ok = 1;
	x.Sync(x.display, 0);
	x.SetErrorHandler(previous);
	if (!ok || x_error) { errno = ERROR_INVALID_WINDOW_HANDLE; return 0; }
	rect->left = sx;
	rect->top = sy;
	rect->right = sx + (int)width;
	rect->bottom = sy + (int)height;
	return 1;
}

BOOL GetClientRect(void *hwnd, RECT *rect)
{
	RECT r;
	if (!x_window(hwnd, 0, &r)) return 0;
	rect->left = rect->top = 0;
	rect->right = r.right - r.left;
	rect->bottom = r.bottom - r.top;
	return 1;
}

BOOL GetWindowRect(void *hwnd, RECT *rect)
{
	return x_window(hwnd, 1, rect);
}

BOOL ClientToScreen(void *hwnd, POINT *point)
{
	RECT r;
	if (!x_window(hwnd, 0, &r)) return 0;
	point->x += r.left;
	point->y += r.top;
	return 1;
}

/* ---- user32: no native window procedure, device context or dialog manager here ---- */

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t DefWindowProc(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam) { return 0; }
BOOL RedrawWindow(void *hwnd, const RECT *update, void *region, uint32_t flags) { return 1; }
void *GetDC(void *hwnd) { return NULL; }
void *GetWindowDC(void *hwnd) { return NULL; }
void *BeginPaint(void *hwnd, void *paint) { return NULL; }

BOOL GetClassInfoEx(void *instance, const WCHAR *className, void *windowClass)
{
	errno = ERROR_CLASS_DOES_NOT_EXIST;
	return 0;
}

intptr_t DialogBoxIndirectParam(void *instance, const void *dialogTemplate, void *parent, void *dialogProc, intptr_t initParam)
{
	errno = ERROR_CALL_NOT_IMPLEMENTED;
	return -1;
}

/* No dialog is ever created here, so there is none to end. */
BOOL EndDialog(void *dialog, intptr_t result)
{
	errno = ERROR_INVALID_HANDLE;
	return 0;
}

/* ---- comctl32 ---- */

BOOL InitCommonControlsEx(const void *init) { return 0; }

/* ---- gdi32: no renderer draws text; a font is only its cell, enough to measure with ----
 * Each character is taken as half as wide as the font is high, so the dialog editor can turn
 * dialog units into pixels; DrawText draws nothing. */

typedef struct { uint32_t tag; int height; int weight; } CellFont;
#define CELL_FONT_TAG 0x544E4F46u
static __thread CellFont *selected_font;

void *CreateFont(int height, int width, int escapement, int orientation, int weight, uint32_t italic,
	uint32_t underline, uint32_t strikeOut, uint32_t charSet, uint32_t outPrecision, uint32_t clipPrecision,
	uint32_t quality, uint32_t pitchAndFamily, const WCHAR *face)
{
	CellFont *font = malloc(sizeof *font);
	if (font == NULL) { errno = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
	font->tag = CELL_FONT_TAG;
	font->height = height < 0 ? -height : height;
	font->weight = weight;
	return font;
}

void *SelectObject(void *dc, void *object)
{
	CellFont *previous = selected_font;
	if (object != NULL && ((CellFont *)object)->tag == CELL_FONT_TAG) selected_font = object;
	else selected_font = NULL;
	return previous;
}

BOOL DeleteObject(void *object)
{
	if (object == NULL || ((CellFont *)object)->tag != CELL_FONT_TAG) { errno = ERROR_INVALID_HANDLE; return 0; }
	if (selected_font == object) selected_font = NULL;
	((CellFont *)object)->tag = 0;
	free(object);
	return 1;
}

/* Fills the eleven leading LONG fields of TEXTMETRICW (height .. digitized aspect). */
BOOL GetTextMetrics(void *dc, int32_t *metrics)
{
	if (selected_font == NULL) { errno = ERROR_INVALID_HANDLE; return 0; }
	int h = selected_font->height;
	memset(metrics, 0, 11 * sizeof(int32_t));
	metrics[0] = h;
	metrics[1] = h - h / 5;
	metrics[2] = h / 5;
	metrics[5] = h / 2;
	metrics[6] = h;
	metrics[7] = selected_font->weight;
	metrics[9] = 96;
	metrics[10] = 96;
	return 1;
}

BOOL GetTextExtentPoint32(void *dc, const WCHAR *text, int length, int32_t *size)
{
	if (selected_font == NULL) { errno = ERROR_INVALID_HANDLE; return 0; }
	size[0] = length * (selected_font->height / 2);
	size[1] = selected_font->height;
	return 1;
}

int SetBkMode(void *dc, int mode) { return 1; }
uint32_t SetTextColor(void *dc, uint32_t color) { return 0; }
int DrawText(void *dc, const WCHAR *text, int length, RECT *rect, uint32_t format) { return 0; }


/* ---- uxtheme, dwmapi: theming is a no-op ---- */

int SetWindowTheme(void *hwnd, const WCHAR *subAppName, const WCHAR *subIdList) { return 0; }
int SetPreferredAppMode(int mode) { return 0; }
void FlushMenuThemes(void) { }
BOOL AllowDarkModeForWindow(void *hwnd, BOOL allow) { return 1; }
int DwmSetWindowAttribute(void *hwnd, uint32_t attribute, const void *value, uint32_t size) { return 0; }

/* ---- oleaut32, mfplay: no type-library loader or media device ---- */

int LoadTypeLibEx(const WCHAR *file, int regKind, void **typeLib)
{
	*typeLib = NULL;
	return E_NOTIMPL;
}

int MFPCreateMediaPlayer(const WCHAR *url, BOOL startPlayback, uint32_t options, void *callback, void *hwnd, void **player)
{
	*player = NULL;
	return E_NOTIMPL;
}

/* ---- cabinet: no compression API ---- */

BOOL CreateDecompressor(uint32_t algorithm, void *routines, void **handle)
{
	*handle = NULL;
	errno = ERROR_NOT_SUPPORTED;
	return 0;
}

BOOL CreateCompressor(uint32_t algorithm, void *routines, void **handle)
{
	*handle = NULL;
	errno = ERROR_NOT_SUPPORTED;
	return 0;
}
