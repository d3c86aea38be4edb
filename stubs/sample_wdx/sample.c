/*
 * Sample content plugin (.wdx) standing in for third-party ones: ComparerCmd loads it through
 * the loader stand-in and reads its fields. It exports the two calls that Plugin.cs makes and
 * computes one field of each type that Plugin.GetValue decodes from the file it is asked about.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <time.h>
#include <sys/stat.h>

#define FILE_ERROR -2

static const struct { const char *name; const char *units; int type; } fields[] = {
    { "Lines", "", 1 },                        /* 32-bit number */
    { "Size", "", 2 },                         /* 64-bit number */
    { "Size in KB", "", 3 },                   /* floating, a 64-bit double */
    { "Modified date", "", 4 },                /* date: year, month, day */
    { "Modified time", "", 5 },                /* time: hour, minute, second */
    { "Empty", "", 6 },                        /* boolean */
    { "Size class", "empty|small|large", 7 },  /* multiple choice, one choice a unit index */
    { "First line", "", 8 },                   /* string */
    { "Text", "", 9 },                         /* full text */
    { "Modified", "", 10 },                    /* date and time as a FILETIME */
};
#define FIELD_COUNT (int)(sizeof(fields) / sizeof(fields[0]))

static void copy_text(char *dest, const char *src, size_t srclen, int maxlen)
{
    size_t n = srclen < (size_t)maxlen - 1 ? srclen : (size_t)maxlen - 1;
    memcpy(dest, src, n);
    dest[n] = 0;
}

int ContentGetSupportedField(int FieldIndex, char *FieldName, char *Units, int maxlen)
{
    if (FieldIndex < 0 || FieldIndex >= FIELD_COUNT)
    {
        return 0;
    }
    copy_text(FieldName, fields[FieldIndex].name, strlen(fields[FieldIndex].name), maxlen);
    copy_text(Units, fields[FieldIndex].units, strlen(fields[FieldIndex].units), maxlen);
    return fields[FieldIndex].type;
}

int ContentGetValue(const char *FileName, int FieldIndex, int UnitIndex, void *FieldValue, int maxlen, int flags)
{
    struct stat st;
    FILE *f = fopen(FileName, "rb");
    if (f == NULL || fstat(fileno(f), &st) != 0 || FieldIndex < 0 || FieldIndex >= FIELD_COUNT)
    {
        if (f != NULL)
        {
            fclose(f);
        }
        return FILE_ERROR;
    }
    char *text = malloc(st.st_size + 1);
    size_t size = fread(text, 1, st.st_size, f);
    fclose(f);
    text[size] = 0;

    int32_t lines = 0;
    for (size_t i = 0; i < size; i++)
    {
        lines += text[i] == '\n';
    }
    if (size > 0 && text[size - 1] != '\n')
    {
        lines++;
    }
    struct tm *local = localtime(&st.st_mtime);
    uint16_t parts[3];

    switch (FieldIndex)
    {
    case 0:
        memcpy(FieldValue, &lines, sizeof(lines));
        break;
    case 1:
        {
            int64_t size64 = (int64_t)size;
            memcpy(FieldValue, &size64, sizeof(size64));
            break;
        }
    case 2:
        {
            double kb = size / 1024.0;
            memcpy(FieldValue, &kb, sizeof(kb));
            break;
        }
    case 3:
        parts[0] = local->tm_year + 1900;
        parts[1] = local->tm_mon + 1;
        parts[2] = local->tm_mday;
        memcpy(FieldValue, parts, sizeof(parts));
        break;
    case 4:
        parts[0] = local->tm_hour;
        parts[1] = local->tm_min;
        parts[2] = local->tm_sec;
        memcpy(FieldValue, parts, sizeof(parts));
        break;
    case 5:
        {
            int32_t empty = size == 0;
            memcpy(FieldValue, &empty, sizeof(empty));
            break;
        }
    case 6:
        {
            /* The choice is empty (0), small (1, under 1 KB) or large (2); the unit asked about
               reads 1 when it is the file's choice. */
            int choice = size == 0 ? 0 : (size < 1024 ? 1 : 2);
            int32_t picked = UnitIndex == choice;
            memcpy(FieldValue, &picked, sizeof(picked));
            break;
        }
    case 7:
        copy_text(FieldValue, text, strcspn(text, "\r\n"), maxlen);
        break;
    case 8:
        copy_text(FieldValue, text, size, maxlen);
        break;
    case 9:
        {
            /* 100-nanosecond ticks since 1601-01-01 UTC, low half first. */
            uint64_t ticks = ((uint64_t)st.st_mtime + 11644473600ULL) * 10000000ULL;
            uint32_t halves[2] = { (uint32_t)ticks, (uint32_t)(ticks >> 32) };
            memcpy(FieldValue, halves, sizeof(halves));
            break;
        }
    }
    free(text);
    return fields[FieldIndex].type;
}
