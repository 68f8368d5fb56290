/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): background scans. Not the
 * driver. A scan runs on its own thread and moves samples into the caller's buffer at the asked
 * rate by the wall clock: scan n (from 0) is taken at t = n / rate after the start and written at
 * buffer index (n mod scans-in-buffer) * channels, so a continuous scan fills the buffer
 * circularly until it is stopped. cbGetIOStatus reports status, count and index; a stop (or the
 * end of a finite scan) returns the function to idle, and the last count and index stay readable.
 */
#define _GNU_SOURCE
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "sim.h"

/* Scan options (bits). */
#define OPT_BACKGROUND 0x1
#define OPT_CONTINUOUS 0x2

static void write_scan(scan_t *s, long n)
{
    board *b = s->board;
    double t = n / s->rate;
    long at = (n % s->bufScans) * s->numChans;
    for (int i = 0; i < s->numChans; i++) {
        int ch = s->firstChan + i;
        if (s->sampleType == SAMPLE_U16) {
            double v = sim_ai_volts(b, ch, t);
            ((uint16_t *)s->buffer)[at + i] = sim_volts_to_counts(v, s->bits, s->lo, s->hi);
        } else {
            /* Counters run on their own clock: the time since the scan started, on the board's. */
            ((uint32_t *)s->buffer)[at + i] = sim_counter(b, ch, s->startTime + t);
        }
    }
}

static void *scan_thread(void *arg)
{
    scan_t *s = arg;
    long done = 0;
    while (!s->stop) {
        double elapsed = sim_now() - s->startTime;
        long target = (long)floor(elapsed * s->rate) + 1; /* scan 0 is taken at the start */
        if (!s->continuous && target > s->totalScans)
            target = s->totalScans;
        if (target > done) {
            pthread_mutex_lock(&g_lock);
            for (long n = done; n < target; n++)
                write_scan(s, n);
            pthread_mutex_unlock(&g_lock);
            done = target;
            __atomic_store_n(&s->curIndex, ((done - 1) % s->bufScans) * s->numChans, __ATOMIC_RELEASE);
            __atomic_store_n(&s->curCount, done * s->numChans, __ATOMIC_RELEASE);
        }
        if (!s->continuous && done >= s->totalScans)
            break;
        {
            double wait = (done / s->rate) - (sim_now() - s->startTime);
            struct timespec ts;
            if (wait > 0.005) wait = 0.005;
            if (wait < 0.0005) wait = 0.0005;
            ts.tv_sec = 0;
            ts.tv_nsec = (long)(wait * 1e9);
            nanosleep(&ts, NULL);
        }
    }
    __atomic_store_n(&s->status, STATUS_IDLE, __ATOMIC_RELEASE);
    return NULL;
}

/* Joins a finished or stopped scan thread. Called without g_lock held. */
static void join_scan(scan_t *s)
{
    if (s->active) {
        pthread_join(s->thread, NULL);
        s->active = 0;
    }
    s->status = STATUS_IDLE;
}

int sim_scan_stop(board *b, int function)
{
    scan_t *s = &b->scans[function];
    s->stop = 1;
    join_scan(s);
    return NOERRORS;
}

void sim_scan_stop_all(board *b)
{
    for (int f = 1; f < NUM_FUNCTIONS; f++)
        sim_scan_stop(b, f);
}

/* Starts the scan described by the fields already set in b->scans[function]. */
static int start_scan(board *b, int function, int options, scan_t *setup)
{
    scan_t *s = &b->scans[function];
    if (s->active && s->status == STATUS_RUNNING)
        return ALREADYACTIVE;
    join_scan(s);

    *s = *setup;
    s->board = b;
    s->function = function;
    s->continuous = (options & OPT_CONTINUOUS) != 0;
    s->stop = 0;
    s->curCount = 0;
    s->curIndex = -1;
    s->status = STATUS_RUNNING;
    s->startTime = sim_now();
    if (pthread_create(&s->thread, NULL, scan_thread, s) != 0) {
        s->status = STATUS_IDLE;
        return NO_MEMORY_FOR_BUFFER;
    }
    s->active = 1;
    if ((options & OPT_BACKGROUND) == 0 && !s->continuous)
        join_scan(s); /* a foreground scan returns when the buffer is full */
    return NOERRORS;
}

static int check_rate_count(int *Rate, int Count, int numChans, double maxRate, void *MemHandle, scan_t *setup)
{
    if (MemHandle == NULL)
        return BADPOINTER;
    if (Rate == NULL || *Rate <= 0 || *Rate > maxRate)
        return BADRATE;
    if (Count < numChans)
        return BADCOUNT;
    setup->buffer = MemHandle;
    setup->numChans = numChans;
    setup->rate = *Rate;
    setup->bufScans = Count / numChans;
    setup->totalScans = Count / numChans;
    return NOERRORS;
}

EXPORT int cbAInScan(int BoardNum, int LowChan, int HighChan, int Count, int *Rate, int Range,
                     void *MemHandle, int Options)
{
    int err;
    scan_t setup;
    board *b = sim_board(BoardNum, &err);
    if (b == NULL)
        return err;
    memset(&setup, 0, sizeof setup);
    if (b->model->numAi == 0 || !b->model->aiHasPacer)
        return BADBOARDTYPE;
    if (LowChan < 0 || HighChan < LowChan || HighChan >= b->model->numAi)
        return BADADCHAN;
    if (!sim_range_limits(Range, &setup.lo, &setup.hi))
        return BADRANGE;
    err = check_rate_count(Rate, Count, HighChan - LowChan + 1, b->model->aiMaxRate, MemHandle, &setup);
    if (err)
        return err;
    if (*Rate * (double)setup.numChans > b->model->aiMaxThroughput)
        return BADRATE;
    setup.firstChan = LowChan;
    setup.bits = b->model->aiBits;
    setup.sampleType = SAMPLE_U16;
    return start_scan(b, AIFUNCTION, Options, &setup);
}

EXPORT int cbCInScan(int BoardNum, int FirstCtr, int LastCtr, int Count, int *Rate, void *MemHandle, int Options)
{
    int err;
    scan_t setup;
    board *b = sim_board(BoardNum, &err);
    if (b == NULL)
        return err;
    memset(&setup, 0, sizeof setup);
    if (b->model->numCtr == 0 || !b->model->ctrHasPacer)
        return BADBOARDTYPE;
    if (FirstCtr < 0 || LastCtr < FirstCtr || LastCtr >= b->model->numCtr)
        return BADCOUNTERDEVNUM;
    err = check_rate_count(Rate, Count, LastCtr - FirstCtr + 1, 100000, MemHandle, &setup);
    if (err)
        return err;
    setup.firstChan = FirstCtr;
    setup.sampleType = SAMPLE_U32;
    return start_scan(b, CTRFUNCTION, Options, &setup);
}

EXPORT int cbGetIOStatus(int BoardNum, int *Status, int *CurCount, int *CurIndex, int FunctionType)
{
    int err;
    scan_t *s;
    board *b = sim_board(BoardNum, &err);
    if (b == NULL)
        return err;
    if (Status == NULL || CurCount == NULL || CurIndex == NULL)
        return BADPOINTER;
    if (FunctionType < AIFUNCTION || FunctionType > DAQOFUNCTION)
        return BADOPTION;
    s = &b->scans[FunctionType];
    *Status = __atomic_load_n(&s->status, __ATOMIC_ACQUIRE);
    *CurIndex = (int)__atomic_load_n(&s->curIndex, __ATOMIC_ACQUIRE);
    *CurCount = (int)__atomic_load_n(&s->curCount, __ATOMIC_ACQUIRE);
    return NOERRORS;
}

EXPORT int cbStopIOBackground(int BoardNum, int FunctionType)
{
    int err;
    board *b = sim_board(BoardNum, &err);
    if (b == NULL)
        return err;
    if (FunctionType < AIFUNCTION || FunctionType > DAQOFUNCTION)
        return BADOPTION;
    return sim_scan_stop(b, FunctionType);
}
