/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): the simulated boards, the
 * device inventory and the create/release life cycle. It is a plain simulation, not the driver.
 *
 * Boards present right after load (as a saved board configuration would give them):
 *   board 0: product id 45, the simulated device (8 AI, 2 AO, 2 digital ports, 2 counters,
 *            1 timer output);
 *   board 1: product id 0x7F01, the composite in/out board.
 * USB inventory: the composite board 0x7F01, the multifunction board 0x7F03 (AI, AO with a
 * pacer, digital, counters, a timer output) and the thermocouple board 0x7F02. The network
 * board 0x7F04 is the Ethernet inventory and answers cbGetNetDeviceDescriptor for localhost
 * only. Product id 45 is never listed; it is created from the descriptor the program makes
 * for a simulated device.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include "sim.h"

board g_boards[MAX_BOARDS];
pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static double g_loadTime;

/* TRIG_POS_EDGE, TRIG_NEG_EDGE, TRIG_HIGH, TRIG_LOW; analog: TRIGABOVE, TRIGBELOW, TRIG_RISING, TRIG_FALLING */
static const int kMultiTriggers[] = { 12, 13, 10, 11, 0, 1, 14, 15 };

static const board_model kModels[] = {
    {
        .productName = "Simulated device", .productId = 45, .interfaceType = 0,
        .uniqueId = NULL, .nuid = 0, .inInventory = 0,
        .serial = "N/A", .firmware = "1.00", .fpgaFirmware = "",
        .numAi = 8, .numTc = 0, .aiBits = 16, .aiMaxRate = 100000, .aiMaxThroughput = 100000, .aiHasPacer = 1,
        .numAiTrigTypes = 0, .aiTrigTypes = NULL,
        .numAo = 2, .aoBits = 16, .aoMaxRate = 1000, .aoHasPacer = 0, .aoFifoSize = 0,
        .numPorts = 2, .bitsPerPort = 8, .digitalHasPacer = 0,
        .numCtr = 2, .ctrBits = 32, .ctrRate = { 1000, 2000 }, .ctrHasPacer = 0,
        .numTmr = 1, .tmrMinFreq = 0.01, .tmrMaxFreq = 1000000.0, .composite = 0,
    },
    {
        .productName = "SIM-COMBO", .productId = 0x7F01, .interfaceType = USB_IFC,
        .uniqueId = "7F0100A1", .nuid = 0x7F0100A1, .inInventory = 1,
        .serial = "7F0100A1", .firmware = "1.20", .fpgaFirmware = "0.90",
        .numAi = 4, .numTc = 0, .aiBits = 16, .aiMaxRate = 100000, .aiMaxThroughput = 100000, .aiHasPacer = 1,
        .numAiTrigTypes = 0, .aiTrigTypes = NULL,
        .numAo = 2, .aoBits = 16, .aoMaxRate = 1000, .aoHasPacer = 0, .aoFifoSize = 0,
        .numPorts = 1, .bitsPerPort = 8, .digitalHasPacer = 0,
        .numCtr = 2, .ctrBits = 32, .ctrRate = { 1000, 2000 }, .ctrHasPacer = 0,
        .numTmr = 0, .composite = 1,
    },
    {
        .productName = "SIM-TEMP", .productId = 0x7F02, .interfaceType = USB_IFC,
        .uniqueId = "7F0200B2", .nuid = 0x7F0200B2, .inInventory = 1,
        .serial = "7F0200B2", .firmware = "2.05", .fpgaFirmware = "",
        .numAi = 0, .numTc = 8, .aiBits = 24, .aiMaxRate = 4, .aiMaxThroughput = 32, .aiHasPacer = 0,
        .numAiTrigTypes = 0, .aiTrigTypes = NULL,
        .numAo = 0, .numPorts = 0, .bitsPerPort = 8, .numCtr = 0, .ctrBits = 32,
        .numTmr = 0, .composite = 0,
    },
    {
        .productName = "SIM-MULTI", .productId = 0x7F03, .interfaceType = USB_IFC,
        .uniqueId = "7F0300C3", .nuid = 0x7F0300C3, .inInventory = 1,
        .serial = "7F0300C3", .firmware = "1.10", .fpgaFirmware = "1.02",
        .numAi = 8, .numTc = 0, .aiBits = 16, .aiMaxRate = 100000, .aiMaxThroughput = 100000, .aiHasPacer = 1,
        .numAiTrigTypes = 8, .aiTrigTypes = kMultiTriggers,
        .numAo = 2, .aoBits = 16, .aoMaxRate = 1000, .aoHasPacer = 1, .aoFifoSize = 2048,
        .numPorts = 2, .bitsPerPort = 8, .digitalHasPacer = 0,
        .numCtr = 2, .ctrBits = 32, .ctrRate = { 1000, 2000 }, .ctrHasPacer = 0,
        .numTmr = 1, .tmrMinFreq = 0.01, .tmrMaxFreq = 1000000.0, .composite = 0,
    },
    {
        .productName = "SIM-NET", .productId = 0x7F04, .interfaceType = ETHERNET_IFC,
        .uniqueId = "7F0400D4", .nuid = 0x7F0400D4, .inInventory = 1,
        .serial = "7F0400D4", .firmware = "1.00", .fpgaFirmware = "",
        .numAi = 4, .numTc = 0, .aiBits = 16, .aiMaxRate = 50000, .aiMaxThroughput = 50000, .aiHasPacer = 1,
        .numAiTrigTypes = 0, .aiTrigTypes = NULL,
        .numAo = 0, .numPorts = 1, .bitsPerPort = 8, .digitalHasPacer = 0,
        .numCtr = 1, .ctrBits = 32, .ctrRate = { 1000 }, .ctrHasPacer = 0,
        .numTmr = 0, .composite = 0,
    },
};

#define NUM_MODELS ((int)(sizeof kModels / sizeof kModels[0]))
#define NET_MODEL_PID 0x7F04

double sim_now(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec + now.tv_nsec * 1e-9 - g_loadTime;
}

const board_model *sim_find_model(uint32_t productId)
{
    for (int i = 0; i < NUM_MODELS; i++)
        if (kModels[i].productId == productId)
            return &kModels[i];
    return NULL;
}

board *sim_board(int bd, int *err)
{
    if (bd < 0 || bd >= MAX_BOARDS || !g_boards[bd].created) {
        if (err)
            *err = BADBOARD;
        return NULL;
    }
    return &g_boards[bd];
}

static void fill_descriptor(DaqDeviceDescriptor *d, const board_model *m)
{
    memset(d, 0, sizeof *d);
    snprintf(d->ProductName, sizeof d->ProductName, "%s", m->productName);
    d->ProductId = m->productId;
    d->InterfaceType = m->interfaceType;
    snprintf(d->DeviceString, sizeof d->DeviceString, "%s", m->productName);
    if (m->uniqueId)
        snprintf(d->UniqueId, sizeof d->UniqueId, "%s", m->uniqueId);
    d->NUID = m->nuid;
}

/* Puts a new board of model m in slot bd. Called with g_lock held and no scan running there. */
static void init_board(int bd, const board_model *m, const DaqDeviceDescriptor *d)
{
    board *b = &g_boards[bd];
    memset(b, 0, sizeof *b);
    b->model = m;
    b->descriptor = *d;
    if (b->descriptor.ProductName[0] == '\0')
        snprintf(b->descriptor.ProductName, sizeof b->descriptor.ProductName, "%s", m->productName);
    b->createdAt = sim_now();
    b->aiMode = 1; /* single-ended, the only mode */
    for (int ch = 0; ch < MAX_AI; ch++) {
        b->aiRange[ch] = 1; /* BIP10V */
        b->sensorType[ch] = (ch < m->numTc) ? SENSOR_THERMOCOUPLE : SENSOR_VOLTAGE;
        b->adChanType[ch] = (ch < m->numTc) ? 300 : 0;
        b->tcType[ch] = 1; /* J */
    }
    /* Channels 5, 6 and 7 carry the sine, square and sawtooth sources until told otherwise. */
    if (m->numAi > 5) b->demo[5] = DEMO_SINE;
    if (m->numAi > 6) b->demo[6] = DEMO_SQUARE;
    if (m->numAi > 7) b->demo[7] = DEMO_SAWTOOTH;
    for (int i = 0; i < MAX_AO; i++)
        b->dacRange[i] = 1;
    for (int c = 0; c < MAX_CTR; c++)
        b->ctrStart[c] = b->createdAt;
    for (int s = 0; s < NUM_FUNCTIONS; s++)
        b->scans[s].curIndex = -1;
    b->created = 1;
}

__attribute__((constructor)) static void sim_load(void)
{
    struct timespec now;
    DaqDeviceDescriptor d;
    clock_gettime(CLOCK_MONOTONIC, &now);
    g_loadTime = now.tv_sec + now.tv_nsec * 1e-9;

    fill_descriptor(&d, sim_find_model(45));
    snprintf(d.UniqueId, sizeof d.UniqueId, "0");
    init_board(0, sim_find_model(45), &d);
    fill_descriptor(&d, sim_find_model(0x7F01));
    init_board(1, sim_find_model(0x7F01), &d);
}

__attribute__((destructor)) static void sim_unload(void)
{
    for (int bd = 0; bd < MAX_BOARDS; bd++)
        if (g_boards[bd].created)
            sim_scan_stop_all(&g_boards[bd]);
}

EXPORT int cbCreateDaqDevice(int BdNum, DaqDeviceDescriptor deviceDescriptor)
{
    const board_model *m;
    if (BdNum < 0 || BdNum >= MAX_BOARDS)
        return BADBOARD;
    m = sim_find_model(deviceDescriptor.ProductId);
    if (m == NULL)
        return BADBOARDTYPE;
    if (deviceDescriptor.InterfaceType != 0 && m->interfaceType != 0
        && (deviceDescriptor.InterfaceType & m->interfaceType) == 0)
        return INVALIDIFC;

    if (g_boards[BdNum].created)
        sim_scan_stop_all(&g_boards[BdNum]);
    pthread_mutex_lock(&g_lock);
    init_board(BdNum, m, &deviceDescriptor);
    pthread_mutex_unlock(&g_lock);
    return NOERRORS;
}

EXPORT int cbReleaseDaqDevice(int BdNum)
{
    int err;
    board *b = sim_board(BdNum, &err);
    if (b == NULL)
        return err;
    sim_scan_stop_all(b);
    pthread_mutex_lock(&g_lock);
    b->created = 0;
    pthread_mutex_unlock(&g_lock);
    return NOERRORS;
}

EXPORT int cbGetDaqDeviceInventory(int InterfaceType, DaqDeviceDescriptor *Inventory, int *NumberOfDevices)
{
    int capacity, found = 0;
    if (NumberOfDevices == NULL)
        return BADPOINTER;
    if ((InterfaceType & (USB_IFC | BLUETOOTH_IFC | ETHERNET_IFC)) == 0)
        return INVALIDIFC;
    capacity = *NumberOfDevices;
    for (int i = 0; i < NUM_MODELS; i++) {
        const board_model *m = &kModels[i];
        if (!m->inInventory || (m->interfaceType & (uint32_t)InterfaceType) == 0)
            continue;
        if (Inventory != NULL && found < capacity)
            fill_descriptor(&Inventory[found], m);
        found++;
    }
    *NumberOfDevices = found < capacity ? found : capacity;
    return NOERRORS;
}

EXPORT int cbGetBoardNumber(DaqDeviceDescriptor DeviceDescriptor)
{
    for (int bd = 0; bd < MAX_BOARDS; bd++) {
        board *b = &g_boards[bd];
        if (b->created && b->descriptor.ProductId == DeviceDescriptor.ProductId
            && strncmp(b->descriptor.UniqueId, DeviceDescriptor.UniqueId, sizeof b->descriptor.UniqueId) == 0)
            return bd;
    }
    return -1;
}

EXPORT int cbGetNetDeviceDescriptor(const char *Host, int Port, DaqDeviceDescriptor *DeviceDescriptor, int Timeout)
{
    (void)Port;
    (void)Timeout;
    if (DeviceDescriptor == NULL)
        return BADPOINTER;
    if (Host == NULL || Host[0] == '\0')
        return INVALIDNETHOST;
    if (strcasecmp(Host, "localhost") != 0)
        return NETDEVNOTFOUND;
    fill_descriptor(DeviceDescriptor, sim_find_model(NET_MODEL_PID));
    return NOERRORS;
}

EXPORT int cbIgnoreInstaCal(void)
{
    return NOERRORS;
}

EXPORT int cbSaveConfig(const char *fileName)
{
    (void)fileName;
    return NOERRORS;
}

EXPORT int cbFlashLED(int BoardNum)
{
    int err;
    return sim_board(BoardNum, &err) ? NOERRORS : err;
}

static const struct {
    int code;
    const char *text;
} kMessages[] = {
    { NOERRORS, "No error has occurred." },
    { BADBOARD, "Invalid board number." },
    { BADPORTNUM, "Invalid digital port number." },
    { BADCOUNTERDEVNUM, "Invalid counter number." },
    { BADADCHAN, "Invalid analog input channel." },
    { BADCOUNT, "Invalid sample count." },
    { BADDAVAL, "Invalid analog output value." },
    { BADDACHAN, "Invalid analog output channel." },
    { ALREADYACTIVE, "A background operation is already running for this function." },
    { BADRATE, "Invalid sample rate." },
    { BADRANGE, "Invalid range." },
    { BADFREQUENCY, "Invalid frequency." },
    { BADDUTYCYCLE, "Invalid duty cycle." },
    { BADPOINTER, "Invalid pointer." },
    { BADBOARDTYPE, "This board does not support this function." },
    { BADOPTION, "Invalid option." },
    { BADDIRECTION, "Invalid digital direction." },
    { BADBITNUMBER, "Invalid digital bit number." },
    { BADCONFIGTYPE, "Invalid configuration type." },
    { BADCONFIGITEM, "Invalid configuration item." },
    { NOBACKGROUND, "No background operation for this function." },
    { BADCHANTYPE, "Invalid channel type." },
    { FUNCTION_NOT_IMPLEMENTED, "Function not implemented." },
    { NETDEVNOTFOUND, "Network device not found." },
    { INVALIDNETHOST, "Invalid host name." },
    { INVALIDIFC, "Invalid interface." },
    { INVALIDAIINPUTMODE, "Invalid analog input mode." },
};

EXPORT int cbGetErrMsg(int ErrCode, char *ErrMsg)
{
    const char *text = NULL;
    if (ErrMsg == NULL)
        return BADPOINTER;
    for (size_t i = 0; i < sizeof kMessages / sizeof kMessages[0]; i++)
        if (kMessages[i].code == ErrCode)
            text = kMessages[i].text;
    if (text)
        snprintf(ErrMsg, 200, "%s", text);
    else
        snprintf(ErrMsg, 200, "Error %d.", ErrCode);
    return NOERRORS;
}
