/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): configuration items and
 * strings, answered per simulated board from its model and state. Not the driver.
 *
 * Item numbers are those of 006 UlApi.ConfigItem. The eight items that UlApi uses without defining
 * them get the numbers 0x400..0x407 (listed in the notes for UlApi); 0x408 tells the timer count,
 * 0x409/0x40A read back a running timer's frequency (Hz) and duty cycle (percent).
 */
#include <math.h>
#include <stdio.h>
#include <string.h>
#include "sim.h"

/* Info types (UlApi.InfoType). */
#define GLOBALINFO 1
#define BOARDINFO 2
#define DIGITALINFO 3
#define COUNTERINFO 4
#define MEMINFO 8

/* Global items. */
#define GIVERSION 0x24
#define GINUMBOARDS 0x26
#define GINUMEXPBOARDS 0x28

/* Board items (UlApi.ConfigItem). */
#define BIBOARDTYPE 0x1
#define BIRANGE 0x6
#define BINUMADCHANS 0x7
#define BIUSESEXPS 0x8
#define BIDINUMDEVS 0x9
#define BICINUMDEVS 0xB
#define BINUMDACHANS 0xD
#define BINUMIOPORTS 0xF
#define BINUMEXPS 0x12
#define BIDACRANGE 0x72
#define BIADCFG 0x75
#define BITEMPREJFREQ 0x79
#define BITCCHANTYPE 0xA9
#define BIFWVERSION 0xAA
#define BINUMTEMPCHANS 0xD0
#define BISERIALNUM 0xD6
#define BITEMPSENSORTYPE 0xEB
#define BIDEVNOTES 0x107
#define BIADRES 0x123
#define BIDACRES 0x124
#define BIHASEXTINFO 0x135
#define BIADNUMCHANMODES 0x138
#define BIADCHANMODE 0x139
#define BIADNUMDIFFRANGES 0x13A
#define BIADNUMSERANGES 0x13C
#define BIADSERANGE 0x13D
#define BIADNUMTRIGTYPES 0x13E
#define BIADTRIGTYPE 0x13F
#define BIADMAXRATE 0x140
#define BIADMAXTHROUGHPUT 0x141
#define BIADHASPACER 0x144
#define BIADCHANTYPES 0x145
#define BIADSCANOPTIONS 0x146
#define BIDACHASPACER 0x14B
#define BIDACSCANOPTIONS 0x14C
#define BIDACFIFOSIZE 0x14D
#define BIDACNUMRANGES 0x14E
#define BIDACDEVRANGE 0x14F
#define BIDACNUMTRIGTYPES 0x150
#define BIDISCONNECT 0x154
#define BINETCONNECTCODE 0x155
#define BICHANTCTYPE 0x15B
#define BIADCHANTYPE 0x163
#define BIDEVUNIQUEID 0x165
#define BIUSERDEVID 0x166
#define BIDEVVERSION 0x167
#define BIADDATARATE 0x16A
#define BIDEVSERIALNUM 0x16B
#define BIDISCANOPTIONS 0x16F
#define BIDOSCANOPTIONS 0x170
#define BICTRSCANOPTIONS 0x171
#define BIDAQISCANOPTIONS 0x172
#define BIDAQOSCANOPTIONS 0x173

/* Items UlApi uses without defining them: the numbers this stand-in answers. */
#define BIDEMOSOURCE 0x400
#define BIFIRMWAREVERSION 0x401
#define BIACHANS 0x402
#define BIINUMCHANS 0x403
#define BICURRENTGAIN 0x404
#define BITSENSORTYPE 0x405
#define BIENETCONNECTIONCODE 0x406
#define BIENETCONFIGSTATE 0x407
#define BINUMTIMERS 0x408
#define BITIMERFREQ 0x409  /* devNum = timer: frequency in Hz (rounded) while running, else 0 */
#define BITIMERDUTY 0x40A  /* devNum = timer: duty cycle in percent (rounded) while running, else 0 */

/* Digital items. */
#define DIINITIALIZED 0x1
#define DIDEVTYPE 0x2
#define DIMASK 0x3
#define DICONFIG 0x5
#define DINUMBITS 0x6
#define DICURVAL 0x7
#define DIINMASK 0x8
#define DIOUTMASK 0x9

/* Counter items. */
#define CIINITIALIZED 0x1
#define CICTRTYPE 0x2
#define CICTRNUM 0x3

#define CTR_TYPE_SCAN_COUNTER 6 /* 32-bit scan counter */
#define SCANOPT_BACKGROUND_CONTINUOUS 0x3

static int ai_channels(const board *b)
{
    return b->model->numAi + b->model->numTc;
}

/* Pointer to the per-channel int that a channel item addresses, or NULL if the item is not one. */
static int *channel_item(board *b, int item, int ch, int *err)
{
    int *table;
    switch (item) {
    case BIDEMOSOURCE: table = b->demo; break;
    case BITCCHANTYPE:
    case BICHANTCTYPE: table = b->tcType; break;
    case BITEMPSENSORTYPE:
    case BITSENSORTYPE: table = b->sensorType; break;
    case BIADCHANTYPE: table = b->adChanType; break;
    case BIADDATARATE: table = b->adDataRate; break;
    case BICURRENTGAIN: table = b->currentGain; break;
    case BIRANGE: table = b->aiRange; break;
    default: return NULL;
    }
    if (ch < 0 || ch >= ai_channels(b) || ch >= MAX_AI) {
        *err = BADADCHAN;
        return NULL;
    }
    return &table[ch];
}

static int wordmask(int bits)
{
    return bits >= 32 ? -1 : (int)((1u << bits) - 1u);
}

static int board_get(board *b, int dev, int item, int *val)
{
    const board_model *m = b->model;
    int err = 0;
    int *slot = channel_item(b, item, dev, &err);
    if (err)
        return err;
    if (slot) {
        *val = *slot;
        return NOERRORS;
    }

    switch (item) {
    case BIBOARDTYPE: *val = (int)m->productId; break;
    case BINUMADCHANS:
    case BIACHANS:
    case BIINUMCHANS: *val = m->numAi; break;
    case BINUMTEMPCHANS: *val = m->numTc; break;
    case BIUSESEXPS:
    case BINUMEXPS: *val = 0; break;
    case BIDINUMDEVS:
    case BINUMIOPORTS: *val = m->numPorts; break;
    case BICINUMDEVS: *val = m->numCtr; break;
    case BINUMDACHANS: *val = m->numAo; break;
    case BINUMTIMERS: *val = m->numTmr; break;
    case BITIMERFREQ:
    case BITIMERDUTY:
        if (dev < 0 || dev >= m->numTmr) return BADCOUNTERDEVNUM;
        if (!b->tmrRunning[dev])
            *val = 0;
        else
            *val = (int)lround(item == BITIMERFREQ ? b->tmrFreq[dev] : b->tmrDuty[dev] * 100.0);
        break;
    case BIADRES: *val = m->aiBits; break;
    case BIDACRES: *val = m->numAo ? m->aoBits : 0; break;
    case BIHASEXTINFO: *val = 1; break;
    case BIADNUMCHANMODES: *val = ai_channels(b) ? 1 : 0; break;
    case BIADCHANMODE:
        if (dev != 0 || ai_channels(b) == 0) return BADCONFIGITEM;
        *val = 1; /* single-ended */
        break;
    case BIADCFG: *val = b->aiMode; break;
    case BIADNUMDIFFRANGES: *val = 0; break;
    case BIADNUMSERANGES: *val = m->numAi ? 1 : 0; break;
    case BIADSERANGE:
        if (dev != 0 || m->numAi == 0) return BADCONFIGITEM;
        *val = 1; /* BIP10V */
        break;
    case BIADNUMTRIGTYPES: *val = m->numAiTrigTypes; break;
    case BIADTRIGTYPE:
        if (dev < 0 || dev >= m->numAiTrigTypes) return BADCONFIGITEM;
        *val = m->aiTrigTypes[dev];
        break;
    case BIADMAXRATE: *val = (int)m->aiMaxRate; break;
    case BIADMAXTHROUGHPUT: *val = (int)m->aiMaxThroughput; break;
    case BIADHASPACER: *val = m->aiHasPacer; break;
    case BIADCHANTYPES: *val = (m->numAi ? 1 : 0) | (m->numTc ? 2 : 0); break;
    case BIADSCANOPTIONS: *val = m->aiHasPacer ? SCANOPT_BACKGROUND_CONTINUOUS : 0; break;
    case BITEMPREJFREQ: *val = b->tempRejFreq; break;
    case BIDACHASPACER: *val = m->aoHasPacer; break;
    case BIDACSCANOPTIONS: *val = m->aoHasPacer ? SCANOPT_BACKGROUND_CONTINUOUS : 0; break;
    case BIDACFIFOSIZE: *val = m->aoFifoSize; break;
    case BIDACNUMRANGES: *val = m->numAo ? 1 : 0; break;
    case BIDACDEVRANGE:
        if (dev != 0 || m->numAo == 0) return BADCONFIGITEM;
        *val = 1; /* BIP10V */
        break;
    case BIDACRANGE:
        if (dev < 0 || dev >= m->numAo) return BADDACHAN;
        *val = b->dacRange[dev];
        break;
    case BIDACNUMTRIGTYPES: *val = 0; break;
    case BIDISCANOPTIONS:
    case BIDOSCANOPTIONS: *val = m->digitalHasPacer ? SCANOPT_BACKGROUND_CONTINUOUS : 0; break;
    case BICTRSCANOPTIONS: *val = m->ctrHasPacer ? SCANOPT_BACKGROUND_CONTINUOUS : 0; break;
    case BIDAQISCANOPTIONS:
    case BIDAQOSCANOPTIONS: *val = m->composite ? 1 : 0; break;
    case BIENETCONNECTIONCODE:
    case BINETCONNECTCODE:
        if (m->interfaceType != ETHERNET_IFC) return BADCONFIGITEM;
        *val = b->netConnectionCode;
        break;
    case BIENETCONFIGSTATE:
    case BIDISCONNECT:
        if (m->interfaceType != ETHERNET_IFC) return BADCONFIGITEM;
        *val = b->netConfigState;
        break;
    default:
        return BADCONFIGITEM;
    }
    return NOERRORS;
}

static int board_set(board *b, int dev, int item, int val)
{
    const board_model *m = b->model;
    int err = 0;
    int *slot = channel_item(b, item, dev, &err);
    if (err)
        return err;
    if (slot) {
        if (item == BIDEMOSOURCE && (val < DEMO_NONE || (val > DEMO_DAMPEDSINE && val != 1000)))
            return BADCONFIGITEM;
        *slot = val;
        return NOERRORS;
    }
    switch (item) {
    case BIADCFG:
        if (val != 0 && val != 1) return INVALIDAIINPUTMODE;
        b->aiMode = val;
        break;
    case BITEMPREJFREQ: b->tempRejFreq = val; break;
    case BIDACRANGE:
        if (dev < 0 || dev >= m->numAo) return BADDACHAN;
        b->dacRange[dev] = val;
        break;
    case BIENETCONNECTIONCODE:
    case BINETCONNECTCODE:
        if (m->interfaceType != ETHERNET_IFC) return BADCONFIGITEM;
        b->netConnectionCode = val;
        break;
    case BIENETCONFIGSTATE:
    case BIDISCONNECT:
        if (m->interfaceType != ETHERNET_IFC) return BADCONFIGITEM;
        b->netConfigState = val;
        break;
    default:
        return BADCONFIGITEM;
    }
    return NOERRORS;
}

static int digital_get(board *b, int port, int item, int *val)
{
    const board_model *m = b->model;
    if (port < 0 || port >= m->numPorts)
        return BADPORTNUM;
    switch (item) {
    case DIINITIALIZED: *val = 1; break;
    case DIDEVTYPE: *val = FIRSTPORTA + port; break;
    case DIMASK:
    case DIINMASK:
    case DIOUTMASK: *val = wordmask(m->bitsPerPort); break;
    case DINUMBITS: *val = m->bitsPerPort; break;
    case DICONFIG: *val = b->outMask[port] ? DIGITALOUT : DIGITALIN; break;
    case DICURVAL: *val = (int)sim_din(b, port); break;
    default: return BADCONFIGITEM;
    }
    return NOERRORS;
}

static int counter_get(board *b, int ctr, int item, int *val)
{
    if (ctr < 0 || ctr >= b->model->numCtr)
        return BADCOUNTERDEVNUM;
    switch (item) {
    case CIINITIALIZED: *val = 1; break;
    case CICTRTYPE: *val = CTR_TYPE_SCAN_COUNTER; break;
    case CICTRNUM: *val = ctr; break;
    default: return BADCONFIGITEM;
    }
    return NOERRORS;
}

EXPORT int cbGetConfig(int InfoType, int BoardNum, int DevNum, int ConfigItem, int *ConfigVal)
{
    int err = NOERRORS, val = 0;
    board *b;
    if (ConfigVal == NULL)
        return BADPOINTER;
    if (InfoType < GLOBALINFO || InfoType > MEMINFO)
        return BADCONFIGTYPE;

    if (InfoType == GLOBALINFO) {
        switch (ConfigItem) {
        case GIVERSION: *ConfigVal = 0x600; return NOERRORS;
        case GINUMBOARDS: *ConfigVal = MAX_BOARDS; return NOERRORS;
        case GINUMEXPBOARDS: *ConfigVal = 0; return NOERRORS;
        default: return BADCONFIGITEM;
        }
    }

    pthread_mutex_lock(&g_lock);
    b = sim_board(BoardNum, &err);
    if (b == NULL) {
        /* An empty slot answers board type 0, so that a caller can walk the slots. */
        if (InfoType == BOARDINFO && ConfigItem == BIBOARDTYPE && BoardNum >= 0 && BoardNum < MAX_BOARDS) {
            val = 0;
            err = NOERRORS;
        }
    } else if (InfoType == BOARDINFO) {
        err = board_get(b, DevNum, ConfigItem, &val);
    } else if (InfoType == DIGITALINFO) {
        err = digital_get(b, DevNum, ConfigItem, &val);
    } else if (InfoType == COUNTERINFO) {
        err = counter_get(b, DevNum, ConfigItem, &val);
    } else {
        err = BADCONFIGITEM;
    }
    pthread_mutex_unlock(&g_lock);
    if (err == NOERRORS)
        *ConfigVal = val;
    return err;
}

EXPORT int cbSetConfig(int InfoType, int BoardNum, int DevNum, int ConfigItem, int ConfigVal)
{
    int err = NOERRORS;
    board *b;
    if (InfoType < GLOBALINFO || InfoType > MEMINFO)
        return BADCONFIGTYPE;
    pthread_mutex_lock(&g_lock);
    b = sim_board(BoardNum, &err);
    if (b != NULL) {
        if (InfoType == BOARDINFO)
            err = board_set(b, DevNum, ConfigItem, ConfigVal);
        else
            err = BADCONFIGITEM;
    }
    pthread_mutex_unlock(&g_lock);
    return err;
}

EXPORT int cbGetConfigString(int InfoType, int BoardNum, int ItemIndex, int ConfigItem, char *ConfigVal, int *maxConfigLen)
{
    int err = NOERRORS;
    const char *text = "";
    board *b;
    if (ConfigVal == NULL || maxConfigLen == NULL)
        return BADPOINTER;
    if (InfoType < GLOBALINFO || InfoType > MEMINFO)
        return BADCONFIGTYPE;
    pthread_mutex_lock(&g_lock);
    b = sim_board(BoardNum, &err);
    if (b != NULL) {
        if (InfoType != BOARDINFO) {
            err = BADCONFIGITEM;
        } else {
            switch (ConfigItem) {
            case BISERIALNUM:
            case BIDEVSERIALNUM:
                text = b->model->serial;
                break;
            case BIDEVUNIQUEID:
                text = b->descriptor.UniqueId;
                break;
            case BIUSERDEVID:
                text = b->descriptor.ProductName;
                break;
            case BIDEVNOTES:
                text = "";
                break;
            case BIFIRMWAREVERSION:
            case BIFWVERSION:
            case BIDEVVERSION:
                /* FirmwareType 0 main, 1 isolated, 2 radio, 3 FPGA. */
                if (ItemIndex == 0)
                    text = b->model->firmware;
                else if (ItemIndex == 3)
                    text = b->model->fpgaFirmware;
                else if (ItemIndex == 1 || ItemIndex == 2)
                    text = "";
                else
                    err = BADCONFIGITEM;
                break;
            default:
                err = BADCONFIGITEM;
                break;
            }
        }
    }
    if (err == NOERRORS) {
        int room = *maxConfigLen;
        int len;
        len = (int)strlen(text);
        if (room <= len) {
            err = STRINGTOOSHORT;
        } else {
            memcpy(ConfigVal, text, (size_t)len + 1);
            *maxConfigLen = len;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return err;
}
