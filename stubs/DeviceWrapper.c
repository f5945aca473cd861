/*
 * Stand-in for DeviceWrapper.dll, the card reader's native library, which can't be had here.
 * The card is simulated as files in the root folder of a drive: IXTADOR.UID, whose first line
 * is the card's UID, marks an Ixta DOR card, and IXTADOR.WP marks it write-protected.
 * A drive comes in as a BSTR: UTF-16 text that ends in 0.
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef unsigned short wchar16;

static char *convert(const char *to, const char *from, char *in, size_t inLength, size_t outLength)
{
    char *out = calloc(outLength + 2, 1);
    char *next = out;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &in, &inLength, &next, &outLength);
    iconv_close(cd);
    return out;
}

static char *cardFile(const wchar16 *drive, const char *name)
{
    size_t length = 0;
    while (drive[length])
    {
        length++;
    }
    char *root = convert("UTF-8", "UTF-16LE", (char *)drive, length * 2, length * 3);
    char *path = malloc(strlen(root) + strlen(name) + 2);
    sprintf(path, "%s/%s", root, name);
    free(root);
    return path;
}

static char *firstLine(const char *path)
{
    char line[256] = "";
    FILE *file = fopen(path, "r");
    if (file == NULL)
    {
        return NULL;
    }
    if (fgets(line, sizeof line, file) == NULL)
    {
        line[0] = 0;
    }
    fclose(file);
    line[strcspn(line, "\r\n")] = 0;
    return strdup(line);
}

static int hasCard(const wchar16 *drive)
{
    char *path = cardFile(drive, "IXTADOR.UID");
    int found = access(path, F_OK) == 0;
    free(path);
    return found;
}

char *NativeGetDeviceId(void)
{
    return firstLine("/etc/machine-id");
}

int isIxtaDorSDCard(const wchar16 *drive)
{
    return hasCard(drive) ? 0 : 1;
}

wchar16 *getDeviceId(const wchar16 *drive)
{
    char *path = cardFile(drive, "IXTADOR.UID");
    char *uid = firstLine(path);
    free(path);
    if (uid == NULL)
    {
        return NULL;
    }
    wchar16 *result = (wchar16 *)convert("UTF-16LE", "UTF-8", uid, strlen(uid), strlen(uid) * 2);
    free(uid);
    return result;
}

int setWriteProtect(const wchar16 *drive, int enable)
{
    if (!hasCard(drive))
    {
        return -1;
    }
    int result = 0;
    char *path = cardFile(drive, "IXTADOR.WP");
    if (enable)
    {
        FILE *file = fopen(path, "w");
        if (file == NULL)
        {
            result = -1;
        }
        else
        {
            fclose(file);
        }
    }
    else
    {
        remove(path);
    }
    free(path);
    return result;
}

int getWriteProtectStatus(const wchar16 *drive)
{
    if (!hasCard(drive))
    {
        return -1;
    }
    char *path = cardFile(drive, "IXTADOR.WP");
    int status = access(path, F_OK) == 0 ? 1 : 0;
    free(path);
    return status;
}
