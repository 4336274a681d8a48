/*
 * Stand-in for the Windows profile API of kernel32.dll that CIniFile calls through DllImport.
 * Mono on Linux has no kernel32, so this library exports GetPrivateProfileString,
 * GetPrivateProfileInt, WritePrivateProfileString, GetPrivateProfileSection and
 * GetPrivateProfileSectionNames over real INI files. Paths may use '\' as separator; section and
 * key names match without regard to case; spaces around names and values are trimmed; written
 * files end their lines with CR LF.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096
#define NAME_SIZE 1024
#define VALUE_SIZE 65536

typedef struct
{
    char *lines[MAX_LINES];
    int count;
} IniFile;

static void to_unix_path(const char *path, char *out, size_t size)
{
    size_t i;
    for (i = 0; path[i] != '\0' && i + 1 < size; i++)
    {
        out[i] = path[i] == '\\' ? '/' : path[i];
    }
    out[i] = '\0';
}

/* Trims in place and returns the first non-blank character. */
static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text))
    {
        text++;
    }
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
    {
        *--end = '\0';
    }
    return text;
}

static void ini_load(const char *path, IniFile *ini)
{
    char unix_path[4096];
    char buffer[VALUE_SIZE];
    FILE *file;
    ini->count = 0;
    to_unix_path(path, unix_path, sizeof(unix_path));
    file = fopen(unix_path, "rb");
    if (file == NULL)
    {
        return;
    }
    while (ini->count < MAX_LINES && fgets(buffer, sizeof(buffer), file) != NULL)
    {
        buffer[strcspn(buffer, "\r\n")] = '\0';
        ini->lines[ini->count++] = strdup(buffer);
    }
    fclose(file);
}

static int ini_save(const char *path, IniFile *ini)
{
    char unix_path[4096];
    FILE *file;
    int i;
    to_unix_path(path, unix_path, sizeof(unix_path));
    file = fopen(unix_path, "wb");
    if (file == NULL)
    {
        return 0;
    }
    for (i = 0; i < ini->count; i++)
    {
        fprintf(file, "%s\r\n", ini->lines[i]);
    }
    fclose(file);
    return 1;
}

static void ini_free(IniFile *ini)
{
    int i;
    for (i = 0; i < ini->count; i++)
    {
        free(ini->lines[i]);
    }
    ini->count = 0;
}

/* Copies the section name of a "[name]" line into name; returns 0 for other lines. */
static int section_name(const char *line, char *name, size_t size)
{
    char copy[VALUE_SIZE];
    char *text, *end;
    snprintf(copy, sizeof(copy), "%s", line);
    text = trim(copy);
    if (*text != '[' || (end = strchr(text, ']')) == NULL)
    {
        return 0;
    }
    *end = '\0';
    snprintf(name, size, "%s", trim(text + 1));
    return 1;
}

/* Splits a "key=value" line into trimmed parts; returns 0 for other lines. */
static int key_value(const char *line, char *key, char *value)
{
    char copy[VALUE_SIZE];
    char *equal, *text;
    snprintf(copy, sizeof(copy), "%s", line);
    text = trim(copy);
    if (*text == ';' || *text == '[' || (equal = strchr(text, '=')) == NULL)
    {
        return 0;
    }
    *equal = '\0';
    snprintf(key, NAME_SIZE, "%s", trim(text));
    snprintf(value, VALUE_SIZE, "%s", trim(equal + 1));
    return 1;
}

/* Index of the section's header line, or -1. */
static int find_section(IniFile *ini, const char *section)
{
    char name[NAME_SIZE];
    int i;
    for (i = 0; i < ini->count; i++)
    {
        if (section_name(ini->lines[i], name, sizeof(name)) && strcasecmp(name, section) == 0)
        {
            return i;
        }
    }
    return -1;
}

/* Index of the line after the section's last line. */
static int section_end(IniFile *ini, int header)
{
    char name[NAME_SIZE];
    int i = header + 1;
    while (i < ini->count && !section_name(ini->lines[i], name, sizeof(name)))
    {
        i++;
    }
    return i;
}

static int find_key(IniFile *ini, int header, const char *key, char *value)
{
    char name[NAME_SIZE];
    int i, end = section_end(ini, header);
    for (i = header + 1; i < end; i++)
    {
        if (key_value(ini->lines[i], name, value) && strcasecmp(name, key) == 0)
        {
            return i;
        }
    }
    return -1;
}

/* Appends text and a null to a double-null list; returns 0 once the buffer is full. */
static int list_add(char *buffer, unsigned int size, unsigned int *used, const char *text)
{
    size_t length = strlen(text);
    if (*used + length + 2 > size)
    {
        return 0;
    }
    memcpy(buffer + *used, text, length + 1);
    *used += (unsigned int)length + 1;
    return 1;
}

static unsigned int list_end(char *buffer, unsigned int size, unsigned int used)
{
    if (size == 0)
    {
        return 0;
    }
    if (size == 1)
    {
        buffer[0] = '\0';
        return 0;
    }
    buffer[used] = '\0';
    if (used == 0)
    {
        buffer[1] = '\0';
    }
    return used;
}

/* Copies the key's value into value; returns 0 when the file, section or key is missing. */
static int read_value(const char *section, const char *key, char *value, const char *path)
{
    IniFile ini;
    int header, found = 0;
    ini_load(path, &ini);
    header = section != NULL && key != NULL ? find_section(&ini, section) : -1;
    if (header >= 0)
    {
        found = find_key(&ini, header, key, value) >= 0;
    }
    ini_free(&ini);
    return found;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *buffer, unsigned int size, const char *path)
{
    char value[VALUE_SIZE];
    const char *result = def != NULL ? def : "";
    size_t length;
    if (buffer == NULL || size == 0)
    {
        return 0;
    }
    if (read_value(section, key, value, path))
    {
        result = value;
    }
    length = strlen(result);
    if (length > size - 1)
    {
        length = size - 1;
    }
    memcpy(buffer, result, length);
    buffer[length] = '\0';
    return (unsigned int)length;
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    char value[VALUE_SIZE];
    if (!read_value(section, key, value, path))
    {
        return (unsigned int)def;
    }
    /* The value's leading decimal integer with its sign; no number gives 0. */
    return (unsigned int)strtol(value, NULL, 10);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    IniFile ini;
    char old_value[VALUE_SIZE];
    char line[NAME_SIZE + VALUE_SIZE];
    int header, index, i, ok;
    if (section == NULL || key == NULL || value == NULL)
    {
        return 0;
    }
    ini_load(path, &ini);
    snprintf(line, sizeof(line), "%s=%s", key, value);
    header = find_section(&ini, section);
    if (header < 0 && ini.count + 2 < MAX_LINES)
    {
        char header_line[NAME_SIZE];
        snprintf(header_line, sizeof(header_line), "[%s]", section);
        header = ini.count;
        ini.lines[ini.count++] = strdup(header_line);
    }
    index = header >= 0 ? find_key(&ini, header, key, old_value) : -1;
    if (index >= 0)
    {
        free(ini.lines[index]);
        ini.lines[index] = strdup(line);
    }
    else if (header >= 0 && ini.count < MAX_LINES)
    {
        /* A new key goes after the section's last non-blank line. */
        index = section_end(&ini, header);
        while (index > header + 1 && trim(strcpy(old_value, ini.lines[index - 1]))[0] == '\0')
        {
            index--;
        }
        for (i = ini.count; i > index; i--)
        {
            ini.lines[i] = ini.lines[i - 1];
        }
        ini.lines[index] = strdup(line);
        ini.count++;
    }
    ok = header >= 0 && ini_save(path, &ini);
    ini_free(&ini);
    return ok;
}

unsigned int GetPrivateProfileSection(const char *section, char *buffer, unsigned int size, const char *path)
{
    IniFile ini;
    char key[NAME_SIZE], value[VALUE_SIZE], entry[NAME_SIZE + VALUE_SIZE];
    unsigned int used = 0;
    int header, end, i;
    if (buffer == NULL)
    {
        return 0;
    }
    ini_load(path, &ini);
    header = section != NULL ? find_section(&ini, section) : -1;
    end = header >= 0 ? section_end(&ini, header) : -1;
    for (i = header + 1; header >= 0 && i < end; i++)
    {
        if (key_value(ini.lines[i], key, value))
        {
            snprintf(entry, sizeof(entry), "%s=%s", key, value);
            if (!list_add(buffer, size, &used, entry))
            {
                break;
            }
        }
    }
    ini_free(&ini);
    return list_end(buffer, size, used);
}

unsigned int GetPrivateProfileSectionNames(char *buffer, unsigned int size, const char *path)
{
    IniFile ini;
    char name[NAME_SIZE];
    unsigned int used = 0;
    int i;
    if (buffer == NULL)
    {
        return 0;
    }
    ini_load(path, &ini);
    for (i = 0; i < ini.count; i++)
    {
        if (section_name(ini.lines[i], name, sizeof(name)) && !list_add(buffer, size, &used, name))
        {
            break;
        }
    }
    ini_free(&ini);
    return list_end(buffer, size, used);
}
