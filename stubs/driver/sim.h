/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): it is not the driver, it is
 * a plain simulation of a few boards for running and testing the program on Linux. This header
 * holds the board model and the per-board state shared by the files of libcbwsim.so.
 */
#ifndef CBWSIM_SIM_H
#define CBWSIM_SIM_H

#include <pthread.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

#define MAX_BOARDS 100 /* board slots 0..99; GINUMBOARDS answers this */
#define MAX_AI 16
#define MAX_AO 4
#define MAX_PORTS 4
#define MAX_CTR 4
#define MAX_TMR 2
#define NUM_FUNCTIONS 8 /* EnumIOStatusFunctions 1..7 index this table */

/* Error codes (006 Enums/UL_Enums.cs, ULErrorCode). */
#define NOERRORS 0
#define BADBOARD 1
#define BADPORTNUM 11
#define BADCOUNTERDEVNUM 12
#define BADADCHAN 16
#define BADCOUNT 17
#define BADDAVAL 19
#define BADDACHAN 20
#define ALREADYACTIVE 22
#define BADRATE 24
#define BADRANGE 30
#define BADPOINTER 35
#define BADBOARDTYPE 41
#define BADOPTION 52
#define BADDIRECTION 66
#define BADBITNUMBER 68
#define BADCONFIGTYPE 104
#define BADCONFIGITEM 105
#define NOBACKGROUND 107
#define STRINGTOOSHORT 108
#define BADCHANTYPE 172
#define BADFREQUENCY 182
#define BADDUTYCYCLE 197
#define NO_MEMORY_FOR_BUFFER 301
#define FUNCTION_NOT_IMPLEMENTED 324
#define NETDEVNOTFOUND 1020
#define INVALIDNETHOST 1029
#define INVALIDIFC 1031
#define INVALIDAIINPUTMODE 1032

/* Interface flags of the descriptor (UlApi.DaqDeviceInterface). */
#define USB_IFC 1
#define BLUETOOTH_IFC 2
#define ETHERNET_IFC 4

/* Function types (UlApi.EnumIOStatusFunctions). */
#define AIFUNCTION 1
#define CTRFUNCTION 5
#define DAQOFUNCTION 7

/* Background status values (UlApi.EnumBackgroundStatus). */
#define STATUS_IDLE 0
#define STATUS_RUNNING 1

/* Digital directions (UlApi.DigitalPortDirection) and the first port code. */
#define DIGITALOUT 1
#define DIGITALIN 2
#define FIRSTPORTA 10

/* Temperature sensor types (UlApi.TempSensorType). */
#define SENSOR_THERMOCOUPLE 2
#define SENSOR_VOLTAGE 5

/* Demo sources (UlApi.DemoSourceType). */
#define DEMO_NONE 0
#define DEMO_SINE 1
#define DEMO_SQUARE 2
#define DEMO_SAWTOOTH 3
#define DEMO_RAMP 4
#define DEMO_DAMPEDSINE 5

/* The 720-byte descriptor, packed (UlApi.DaqDeviceDescriptor_Struct). */
#pragma pack(push, 1)
typedef struct {
    char ProductName[64];
    uint32_t ProductId;
    uint32_t InterfaceType;
    char DeviceString[64];
    char UniqueId[64];
    int64_t NUID;
    char Reserved[512];
} DaqDeviceDescriptor;
#pragma pack(pop)
_Static_assert(sizeof(DaqDeviceDescriptor) == 720, "the descriptor is 720 bytes");

/* What a kind of board has: fixed for the product. */
typedef struct {
    const char *productName;
    uint32_t productId;
    uint32_t interfaceType;
    const char *uniqueId;  /* of the one unit listed in the inventory, or NULL */
    int64_t nuid;
    int inInventory;       /* listed by cbGetDaqDeviceInventory (USB and network boards) */
    const char *serial;
    const char *firmware;  /* main firmware version */
    const char *fpgaFirmware; /* "" when the board has no FPGA */

    int numAi;             /* voltage input channels */
    int numTc;             /* thermocouple input channels (a board has these or voltage inputs) */
    int aiBits;
    double aiMaxRate;      /* per channel, hardware paced */
    double aiMaxThroughput;
    int aiHasPacer;
    int numAiTrigTypes;
    const int *aiTrigTypes;

    int numAo;
    int aoBits;
    double aoMaxRate;
    int aoHasPacer;
    int aoFifoSize;

    int numPorts;          /* digital ports FirstPortA, FirstPortB, ... */
    int bitsPerPort;
    int digitalHasPacer;

    int numCtr;            /* event counters */
    int ctrBits;
    double ctrRate[MAX_CTR]; /* simulated input events per second */
    int ctrHasPacer;

    int numTmr;            /* timer (pulse) outputs */
    double tmrMinFreq, tmrMaxFreq;

    int composite;         /* composite in/out scans (DAQI/DAQO) */
} board_model;

/* One background operation (a scan). */
typedef struct scan {
    int active;            /* a thread exists (running or finished, not yet joined) */
    volatile int stop;     /* set by cbStopIOBackground */
    volatile int status;   /* STATUS_IDLE / STATUS_RUNNING */
    volatile long curCount;  /* samples moved since the start, whole scans only */
    volatile long curIndex;  /* buffer index of the first sample of the last whole scan, or -1 */
    pthread_t thread;

    struct board *board;
    int function;          /* AIFUNCTION, CTRFUNCTION */
    int firstChan;
    int numChans;          /* channels per scan */
    double lo, hi;         /* range of analog samples */
    int bits;
    long bufScans;         /* whole scans that fit in the buffer */
    long totalScans;       /* scans to take when not continuous */
    double rate;           /* scans per second */
    void *buffer;
    int sampleType;        /* SAMPLE_U16 / SAMPLE_U32 */
    int continuous;
    double startTime;
} scan_t;

/* Sample formats in a scan buffer. */
#define SAMPLE_U16 0       /* analog counts */
#define SAMPLE_U32 1       /* counter values */

/* Per-board state, kept while the board is created. */
typedef struct board {
    int created;
    const board_model *model;
    DaqDeviceDescriptor descriptor;
    double createdAt;

    int demo[MAX_AI];
    int tcType[MAX_AI];
    int sensorType[MAX_AI];
    int adChanType[MAX_AI];
    int adDataRate[MAX_AI];
    int currentGain[MAX_AI];
    int aiRange[MAX_AI];
    int aiMode;            /* 0 differential, 1 single-ended */
    int tempRejFreq;
    int dacRange[MAX_AO];
    double ao[MAX_AO];     /* volts last written */

    uint32_t dout[MAX_PORTS];   /* output latch */
    uint32_t outMask[MAX_PORTS]; /* 1 = bit is an output */

    int64_t ctrLoad[MAX_CTR];
    double ctrStart[MAX_CTR];
    uint32_t ctrLimit[MAX_CTR][4]; /* registers written with CLoad32 beyond the count */
    int ctrMode[MAX_CTR];

    double tmrFreq[MAX_TMR];
    double tmrDuty[MAX_TMR];
    int tmrRunning[MAX_TMR];

    int netConnectionCode;
    int netConfigState;

    scan_t scans[NUM_FUNCTIONS];
} board;

extern board g_boards[MAX_BOARDS];
extern pthread_mutex_t g_lock;

/* boards.c */
const board_model *sim_find_model(uint32_t productId);
board *sim_board(int bd, int *err);       /* created board or NULL with *err set */
double sim_now(void);

/* signals.c */
double sim_ai_volts(board *b, int ch, double t);
double sim_tc_celsius(board *b, int ch, double t);
uint32_t sim_din(board *b, int port);
uint32_t sim_counter(board *b, int ctr, double t);
int sim_port_index(board *b, int portType, int *bitOffset);
uint16_t sim_volts_to_counts(double volts, int bits, double lo, double hi);
int sim_range_limits(int range, double *lo, double *hi);

/* scan.c */

int sim_scan_stop(board *b, int function);
void sim_scan_stop_all(board *b);

#endif
