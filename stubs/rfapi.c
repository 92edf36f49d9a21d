/*
 * Stand-in for the D8 reader's rfapi.dll (not the vendor's library): the device is not on this
 * machine. The Mifare 1K card on the reader is the file named by RFAPI_CARD: 16 sectors of 4
 * blocks of 16 bytes; block 3 of each sector is its trailer, whose first 6 bytes are key A. The
 * reader holds the factory key, six 0xFF bytes. Only the calls that D8Util makes are here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BLOCK_SIZE 16
#define BLOCKS 64
#define SECTORS (BLOCKS / 4)
#define KEY_SIZE 6

static unsigned char card[BLOCKS][BLOCK_SIZE];
static int present;
static int sector_authenticated = -1;

static int save_card(void)
{
    const char *path = getenv("RFAPI_CARD");
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (!f)
        return 1;
    int ok = fwrite(card, 1, sizeof card, f) == sizeof card;
    return fclose(f) != 0 || !ok;
}

int rf_init(short port, int baud) { return 1; }
short rf_exit(int icdev) { return 0; }
short rf_halt(int icdev) { return 0; }
short rf_beep(int icdev, unsigned short msec) { return 0; }

short rf_get_status(int icdev, unsigned char *status)
{
    strcpy((char *)status, "D8 stand-in");
    return 0;
}

short rf_card(int icdev, unsigned char mode, unsigned char *snr)
{
    const char *path = getenv("RFAPI_CARD");
    FILE *f = path ? fopen(path, "rb") : NULL;
    present = 0;
    sector_authenticated = -1;
    if (!f)
        return 1;
    present = fread(card, 1, sizeof card, f) == sizeof card;
    fclose(f);
    if (!present)
        return 1;
    memcpy(snr, card[0], 4);
    return 0;
}

short hex_a(const unsigned char *hex, unsigned char *a, unsigned char length)
{
    static const char digits[] = "0123456789ABCDEF";
    for (int i = 0; i < length; i++) {
        a[2 * i] = digits[hex[i] >> 4];
        a[2 * i + 1] = digits[hex[i] & 15];
    }
    return 0;
}

short rf_authentication_key(int icdev, unsigned char mode, int sector, const unsigned char *key)
{
    sector_authenticated = -1;
    if (!present || sector < 0 || sector >= SECTORS || memcmp(key, card[sector * 4 + 3], KEY_SIZE) != 0)
        return 1;
    sector_authenticated = sector;
    return 0;
}

short rf_authentication(int icdev, unsigned char mode, int sector)
{
    static const unsigned char factory_key[KEY_SIZE] = {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
    return rf_authentication_key(icdev, mode, sector, factory_key);
}

short rf_read(int icdev, int block, unsigned char *data)
{
    if (block < 0 || block / 4 != sector_authenticated)
        return 1;
    memcpy(data, card[block], BLOCK_SIZE);
    return 0;
}

short rf_write(int icdev, int block, const unsigned char *data)
{
    if (block < 0 || block / 4 != sector_authenticated)
        return 1;
    memcpy(card[block], data, BLOCK_SIZE);
    return save_card();
}
