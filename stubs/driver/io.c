/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): single reads and writes on a
 * simulated board (analog in/out, thermocouples, digital ports, counters, timer output) and the
 * configuration calls that only need to be remembered. Not the driver. On a thermocouple board
 * cbVIn reads a channel's temperature in degrees Celsius.
 */
#include <math.h>
#include <stddef.h>
#include "sim.h"

/* Locks the driver state and finds a created board; on failure returns with the lock released. */
static board *lock_board(int bd, int *err)
{
    board *b;
    pthread_mutex_lock(&g_lock);
    b = sim_board(bd, err);
    if (b == NULL)
        pthread_mutex_unlock(&g_lock);
    return b;
}

#define UNLOCK_RETURN(code) do { int rc_ = (code); pthread_mutex_unlock(&g_lock); return rc_; } while (0)

/* ---- analog input ---- */

EXPORT int cbVIn(int BoardNum, int Chan, int Range, float *DataValue, int Options)
{
    int err;
    double lo, hi, v;
    board *b;
    (void)Options;
    if (DataValue == NULL)
        return BADPOINTER;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (b->model->numAi == 0 && b->model->numTc > 0) {
        /* A thermocouple board: the channel reads its temperature in degrees Celsius. */
        if (Chan < 0 || Chan >= b->model->numTc)
            UNLOCK_RETURN(BADADCHAN);
        *DataValue = (float)sim_tc_celsius(b, Chan, sim_now());
        UNLOCK_RETURN(NOERRORS);
    }
    if (Chan < 0 || Chan >= b->model->numAi)
        UNLOCK_RETURN(BADADCHAN);
    if (!sim_range_limits(Range, &lo, &hi))
        UNLOCK_RETURN(BADRANGE);
    v = sim_ai_volts(b, Chan, sim_now());
    if (v < lo) v = lo;
    if (v > hi) v = hi;
    *DataValue = (float)v;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbAChanInputMode(int BoardNum, int Chan, int InputMode)
{
    int err;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (Chan < 0 || Chan >= b->model->numAi + b->model->numTc)
        UNLOCK_RETURN(BADADCHAN);
    if (InputMode != 0 && InputMode != 1 && InputMode != 16)
        UNLOCK_RETURN(INVALIDAIINPUTMODE);
    b->aiMode = InputMode == 0 ? 0 : 1;
    UNLOCK_RETURN(NOERRORS);
}

/* ---- analog output ---- */

EXPORT int cbVOut(int BoardNum, int Chan, int Range, float DataValue, int Options)
{
    int err;
    double lo, hi;
    board *b;
    (void)Options;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (Chan < 0 || Chan >= b->model->numAo)
        UNLOCK_RETURN(BADDACHAN);
    if (!sim_range_limits(Range, &lo, &hi))
        UNLOCK_RETURN(BADRANGE);
    if (DataValue < lo || DataValue > hi || isnan(DataValue))
        UNLOCK_RETURN(BADDAVAL);
    b->ao[Chan] = DataValue;
    UNLOCK_RETURN(NOERRORS);
}

/* ---- digital ports: outputs read back on the inputs of the same port ---- */

EXPORT int cbDConfigPort(int BoardNum, int PortType, int Direction)
{
    int err, port;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    port = sim_port_index(b, PortType, NULL);
    if (port < 0)
        UNLOCK_RETURN(BADPORTNUM);
    if (Direction == DIGITALOUT)
        b->outMask[port] = 0xFFFFFFFFu;
    else if (Direction == DIGITALIN)
        b->outMask[port] = 0;
    else
        UNLOCK_RETURN(BADDIRECTION);
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbDConfigBit(int BoardNum, int PortType, int BitNum, int Direction)
{
    int err, port, bits;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (sim_port_index(b, PortType, NULL) < 0)
        UNLOCK_RETURN(BADPORTNUM);
    bits = b->model->bitsPerPort;
    /* Bits are numbered on from the given port: bit 8 of FirstPortA is bit 0 of FirstPortB. */
    port = (PortType - FIRSTPORTA) + (BitNum >= 0 ? BitNum / bits : 0);
    if (BitNum < 0 || port >= b->model->numPorts)
        UNLOCK_RETURN(BADBITNUMBER);
    if (Direction == DIGITALOUT)
        b->outMask[port] |= 1u << (BitNum % bits);
    else if (Direction == DIGITALIN)
        b->outMask[port] &= ~(1u << (BitNum % bits));
    else
        UNLOCK_RETURN(BADDIRECTION);
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbDIn(int BoardNum, int PortType, unsigned short *DataValue)
{
    int err, port;
    board *b;
    if (DataValue == NULL)
        return BADPOINTER;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    port = sim_port_index(b, PortType, NULL);
    if (port < 0)
        UNLOCK_RETURN(BADPORTNUM);
    *DataValue = (unsigned short)sim_din(b, port);
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbDOut(int BoardNum, int PortType, unsigned short DataValue)
{
    int err, port;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    port = sim_port_index(b, PortType, NULL);
    if (port < 0)
        UNLOCK_RETURN(BADPORTNUM);
    b->dout[port] = DataValue;
    UNLOCK_RETURN(NOERRORS);
}

/* ---- counters: counter n counts (n + 1) * 1000 events/s from its last load or clear ---- */

static board *lock_counter(int bd, int ctr, int *err)
{
    board *b = lock_board(bd, err);
    if (b != NULL && (ctr < 0 || ctr >= b->model->numCtr)) {
        pthread_mutex_unlock(&g_lock);
        *err = BADCOUNTERDEVNUM;
        return NULL;
    }
    return b;
}

EXPORT int cbCIn32(int BoardNum, int CounterNum, unsigned int *Count)
{
    int err;
    board *b;
    if (Count == NULL)
        return BADPOINTER;
    if ((b = lock_counter(BoardNum, CounterNum, &err)) == NULL)
        return err;
    *Count = sim_counter(b, CounterNum, sim_now());
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbCIn64(int BoardNum, int CounterNum, unsigned long long *Count)
{
    int err;
    board *b;
    if (Count == NULL)
        return BADPOINTER;
    if ((b = lock_counter(BoardNum, CounterNum, &err)) == NULL)
        return err;
    *Count = sim_counter(b, CounterNum, sim_now());
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbCLoad32(int BoardNum, int RegNum, unsigned int LoadValue)
{
    int err, ctr;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (RegNum >= 0 && RegNum < 900) {
        ctr = RegNum;
        if (ctr >= b->model->numCtr)
            UNLOCK_RETURN(BADCOUNTERDEVNUM);
        b->ctrLoad[ctr] = LoadValue;
        b->ctrStart[ctr] = sim_now();
    } else if (RegNum >= 900 && RegNum < 1300) {
        /* 900/1000: min/max limit, 1100/1200: output values; + counter number. */
        ctr = RegNum % 100;
        if (ctr >= b->model->numCtr || ctr >= MAX_CTR)
            UNLOCK_RETURN(BADCOUNTERDEVNUM);
        b->ctrLimit[ctr][(RegNum - 900) / 100] = LoadValue;
    } else {
        UNLOCK_RETURN(BADCOUNTERDEVNUM);
    }
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbCClear(int BoardNum, int CounterNum)
{
    int err;
    board *b;
    if ((b = lock_counter(BoardNum, CounterNum, &err)) == NULL)
        return err;
    b->ctrLoad[CounterNum] = 0;
    b->ctrStart[CounterNum] = sim_now();
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbCConfigScan(int BoardNum, int CounterNum, int Mode, int DebounceTime, int DebounceMode,
                         int EdgeDetection, int TickSize, int MapCounter)
{
    int err;
    board *b;
    (void)DebounceTime; (void)DebounceMode; (void)EdgeDetection; (void)TickSize; (void)MapCounter;
    if ((b = lock_counter(BoardNum, CounterNum, &err)) == NULL)
        return err;
    b->ctrMode[CounterNum] = Mode;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbC8254Config(int BoardNum, int CounterNum, int Config)
{
    int err;
    (void)Config;
    if (lock_counter(BoardNum, CounterNum, &err) == NULL)
        return err;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbC9513Config(int BoardNum, int CounterNum, int GateControl, int CounterEdge, int CountSource,
                         int SpecialGate, int Reload, int RecycleMode, int BCDMode, int CountDirection,
                         int OutputControl)
{
    int err;
    (void)GateControl; (void)CounterEdge; (void)CountSource; (void)SpecialGate; (void)Reload;
    (void)RecycleMode; (void)BCDMode; (void)CountDirection; (void)OutputControl;
    if (lock_counter(BoardNum, CounterNum, &err) == NULL)
        return err;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbC7266Config(int BoardNum, int CounterNum, int Quadrature, int CountingMode, int DataEncoding,
                         int IndexMode, int InvertIndex, int FlagPins, int GateEnable)
{
    int err;
    (void)Quadrature; (void)CountingMode; (void)DataEncoding; (void)IndexMode; (void)InvertIndex;
    (void)FlagPins; (void)GateEnable;
    if (lock_counter(BoardNum, CounterNum, &err) == NULL)
        return err;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbCStatus(int BoardNum, int CounterNum, unsigned int *StatusBits)
{
    int err;
    if (StatusBits == NULL)
        return BADPOINTER;
    if (lock_counter(BoardNum, CounterNum, &err) == NULL)
        return err;
    *StatusBits = 0;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbSetTrigger(int BoardNum, int TrigType, int LowThreshold, int HighThreshold)
{
    int err;
    (void)TrigType; (void)LowThreshold; (void)HighThreshold;
    if (lock_board(BoardNum, &err) == NULL)
        return err;
    UNLOCK_RETURN(NOERRORS);
}

/* ---- timer output: a pulse train at the asked frequency and duty cycle, while started ---- */

EXPORT int cbPulseOutStart(int BoardNum, int TimerNum, double *Frequency, double *DutyCycle,
                           unsigned int PulseCount, double *InitialDelay, int IdleState, int Options)
{
    int err;
    board *b;
    (void)PulseCount; (void)InitialDelay; (void)IdleState; (void)Options;
    if (Frequency == NULL || DutyCycle == NULL)
        return BADPOINTER;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (TimerNum < 0 || TimerNum >= b->model->numTmr)
        UNLOCK_RETURN(BADCOUNTERDEVNUM);
    if (!(*Frequency >= b->model->tmrMinFreq && *Frequency <= b->model->tmrMaxFreq))
        UNLOCK_RETURN(BADFREQUENCY);
    if (!(*DutyCycle > 0.0 && *DutyCycle < 1.0))
        UNLOCK_RETURN(BADDUTYCYCLE);
    /* The frequency and duty cycle are used as asked; they are written back unchanged. */
    b->tmrFreq[TimerNum] = *Frequency;
    b->tmrDuty[TimerNum] = *DutyCycle;
    b->tmrRunning[TimerNum] = 1;
    UNLOCK_RETURN(NOERRORS);
}

EXPORT int cbPulseOutStop(int BoardNum, int TimerNum)
{
    int err;
    board *b;
    if ((b = lock_board(BoardNum, &err)) == NULL)
        return err;
    if (TimerNum < 0 || TimerNum >= b->model->numTmr)
        UNLOCK_RETURN(BADCOUNTERDEVNUM);
    b->tmrRunning[TimerNum] = 0;
    UNLOCK_RETURN(NOERRORS);
}
