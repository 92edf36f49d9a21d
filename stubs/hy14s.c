/*
 * Stand-in for the D6 reader's Hy14s.dll (not the vendor's library): the device is not on this
 * machine. The SLE4442 card in the reader is the file named by HY14S_CARD: 256 bytes of main
 * memory, then the card's PSC as 6 hex characters. Only the calls that D6Util makes are here.
 * Strings arrive as zero-terminated UTF-8, as Mono passes them on Linux.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define CARD_SIZE 256
#define PSC_SIZE 6

static unsigned char memory[CARD_SIZE];
static char psc[PSC_SIZE + 1];
static int powered;
static int psc_checked;

static int save_card(void)
{
    const char *path = getenv("HY14S_CARD");
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (!f)
        return 1;
    int ok = fwrite(memory, 1, CARD_SIZE, f) == CARD_SIZE && fwrite(psc, 1, PSC_SIZE, f) == PSC_SIZE;
    return fclose(f) != 0 || !ok;
}

int InitCom(int port, int baud) { return 0; }
int CloseCom(void) { return 0; }
int Set_IFD(char ifd) { return 0; }
int Set_ICC_Type(char type) { return 0; }
int Buzz_Sound(int count) { return 0; }

int ICC_Power_Up(char *rsp, int len)
{
    const char *path = getenv("HY14S_CARD");
    FILE *f = path ? fopen(path, "rb") : NULL;
    powered = psc_checked = 0;
    if (!f)
        return 1;
    memset(psc, 0, sizeof psc);
    powered = fread(memory, 1, CARD_SIZE, f) == CARD_SIZE && fread(psc, 1, PSC_SIZE, f) == PSC_SIZE;
    fclose(f);
    return !powered;
}

int ICC_Power_Down(void)
{
    powered = psc_checked = 0;
    return 0;
}

int SLE4442_Check_PSC(const char *code)
{
    psc_checked = powered && code && strcasecmp(code, psc) == 0;
    return !psc_checked;
}

int SLE4442_Read_Data(int address, char *buf, int len)
{
    if (!powered || address < 0 || len < 0 || address + len > CARD_SIZE)
        return 1;
    memcpy(buf, memory + address, len);
    buf[len] = 0;
    return 0;
}

int SLE4442_Write_Data(int address, const char *data, int len)
{
    if (!psc_checked || address < 0 || len < 0 || address + len > CARD_SIZE)
        return 1;
    size_t given = data ? strlen(data) : 0;
    for (int i = 0; i < len; i++)
        memory[address + i] = i < (int)given ? data[i] : 0;
    return save_card();
}
