/*
 * Stand-in for the native DAQ device driver (cbw64.dll / cbw32.dll): the simulated signals.
 * Nothing here comes from a device; every value is generated from the board state and time.
 *
 * Analog input channel k of every board, at time t in seconds:
 *   k = 0, 1 : the last value written to analog output k (loopback), 0 V at start;
 *   k = 5, 6, 7 (and any channel given a demo source): 10 Hz sine, square or sawtooth, 5 V peak;
 *   others   : a constant k * 0.5 V.
 * Thermocouple channel k: 22 °C + 0.5 °C per channel, with a slow 0.2 °C swing (60 s period).
 * Digital ports: what was last written to the port's outputs reads back on its inputs.
 * Counter n: counts (n + 1) * 1000 events per second from its last load or clear, 32-bit wrap.
 */
#include <math.h>
#include "sim.h"

#define SIGNAL_HZ 10.0
#define SIGNAL_PEAK 5.0

static double demo_value(int source, double t)
{
    double phase = fmod(t * SIGNAL_HZ, 1.0);
    if (phase < 0)
        phase += 1.0;
    switch (source) {
    case DEMO_SINE:
        return SIGNAL_PEAK * sin(2.0 * M_PI * SIGNAL_HZ * t);
    case DEMO_SQUARE:
        return phase < 0.5 ? SIGNAL_PEAK : -SIGNAL_PEAK;
    case DEMO_SAWTOOTH:
        return -SIGNAL_PEAK + 2.0 * SIGNAL_PEAK * phase;
    case DEMO_RAMP:
        return -SIGNAL_PEAK + 2.0 * SIGNAL_PEAK * (phase < 0.5 ? 2.0 * phase : 2.0 - 2.0 * phase);
    case DEMO_DAMPEDSINE:
        return SIGNAL_PEAK * exp(-3.0 * phase) * sin(2.0 * M_PI * 4.0 * phase);
    default:
        return 0.0;
    }
}

double sim_ai_volts(board *b, int ch, double t)
{
    if (ch >= 0 && ch < MAX_AI && b->demo[ch] != DEMO_NONE)
        return demo_value(b->demo[ch], t);
    if (ch < b->model->numAo && ch < 2)
        return b->ao[ch];
    return ch * 0.5;
}

double sim_tc_celsius(board *b, int ch, double t)
{
    (void)b;
    return 22.0 + 0.5 * ch + 0.2 * sin(2.0 * M_PI * t / 60.0);
}

uint32_t sim_din(board *b, int port)
{
    uint32_t mask = (b->model->bitsPerPort >= 32) ? 0xFFFFFFFFu : ((1u << b->model->bitsPerPort) - 1u);
    return b->dout[port] & mask;
}

uint32_t sim_counter(board *b, int ctr, double t)
{
    double elapsed = t - b->ctrStart[ctr];
    int64_t events;
    if (elapsed < 0)
        elapsed = 0;
    events = (int64_t)floor(elapsed * b->model->ctrRate[ctr]);
    return (uint32_t)(b->ctrLoad[ctr] + events);
}

/* Index of a port code (FirstPortA = 10, FirstPortB = 11, ...), or -1. */
int sim_port_index(board *b, int portType, int *bitOffset)
{
    int index = portType - FIRSTPORTA;
    if (index < 0 || index >= b->model->numPorts)
        return -1;
    if (bitOffset)
        *bitOffset = index * b->model->bitsPerPort;
    return index;
}

/* Limits of a range code (UlApi.EnumADRanges); 0 when the code is unknown. */
int sim_range_limits(int range, double *lo, double *hi)
{
    double span;
    switch (range) {
    case 1: span = 10.0; break;   /* BIP10V */
    case 0: span = 5.0; break;    /* BIP5V */
    case 2: span = 2.5; break;    /* BIP2PT5V */
    case 3: span = 1.25; break;   /* BIP1PT25V */
    case 4: span = 1.0; break;    /* BIP1V */
    case 100: *lo = 0; *hi = 10.0; return 1; /* UNI10V */
    case 101: *lo = 0; *hi = 5.0; return 1;  /* UNI5V */
    default: return 0;
    }
    *lo = -span;
    *hi = span;
    return 1;
}

uint16_t sim_volts_to_counts(double volts, int bits, double lo, double hi)
{
    double full = ldexp(1.0, bits);
    double counts = floor((volts - lo) * full / (hi - lo));
    if (counts < 0)
        counts = 0;
    if (counts > full - 1)
        counts = full - 1;
    return (uint16_t)counts;
}
