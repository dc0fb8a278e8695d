/*
 * Stand-in for the native PrivarenDSP library the game's DSP scripts call through DllImport:
 * vector arithmetic, a real FFT, a streaming resampler and the salience analyser. Written from the
 * scripts' calls (their argument meanings, not the declarations' names, where they differ).
 *
 * Salience: a frame of samples is windowed, zero-padded and transformed, and the game's own
 * playback magnitude times the crosstalk cancel factor is taken off its spectrum; the salience of
 * a frequency is the weighted sum of the spectrum's magnitude at its first five harmonics
 * (weights 1, 0.8, 0.64...), scaled so a sine of amplitude A gives about A at its own frequency. 60 log-spaced critical bands (50 Hz to the
 * Nyquist frequency) give band powers, compressed levels (power^0.3) and their sum as loudness.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define BANDS 60
#define HARMONICS 5
#define PAD 4

static size_t min3(size_t a, size_t b, size_t c) { size_t m = a < b ? a : b; return m < c ? m : c; }

/* ---------- vectors ---------- */

EXPORT void VectorElementWiseMultiply(float *a, size_t ia, size_t na, float *b, size_t ib, size_t nb, float *c, size_t ic, size_t nc)
{
    size_t n = min3(na, nb, nc);
    for (size_t i = 0; i < n; i++) c[ic + i] = a[ia + i] * b[ib + i];
}

EXPORT void VectorElementWiseAdd(float *a, size_t ia, size_t na, float *b, size_t ib, size_t nb, float *c, size_t ic, size_t nc)
{
    size_t n = min3(na, nb, nc);
    for (size_t i = 0; i < n; i++) c[ic + i] = a[ia + i] + b[ib + i];
}

EXPORT void VectorElementWiseSquare(float *a, size_t ia, size_t na, float *d, size_t id, size_t nd)
{
    size_t n = na < nd ? na : nd;
    for (size_t i = 0; i < n; i++) d[id + i] = a[ia + i] * a[ia + i];
}

/* Fills size values from index, one every stride values. */
EXPORT void VectorFill(float *v, size_t index, size_t size, float value, int stride)
{
    if (stride < 1) stride = 1;
    for (size_t i = 0; i < size; i += (size_t)stride) v[index + i] = value;
}

EXPORT void VectorScalarMultiply(float *a, size_t ia, size_t na, float s, float *d, size_t id, size_t nd)
{
    size_t n = na < nd ? na : nd;
    for (size_t i = 0; i < n; i++) d[id + i] = a[ia + i] * s;
}

EXPORT void VectorScalarAdd(float *a, size_t ia, size_t na, float s, float *d, size_t id, size_t nd)
{
    size_t n = na < nd ? na : nd;
    for (size_t i = 0; i < n; i++) d[id + i] = a[ia + i] + s;
}

EXPORT float VectorSumOfSquares(float *a, size_t ia, size_t na)
{
    double s = 0;
    for (size_t i = 0; i < na; i++) s += (double)a[ia + i] * a[ia + i];
    return (float)s;
}

/* Index of the largest value, counted from index. */
EXPORT size_t VectorMaxValueIndex(float *a, size_t ia, size_t na)
{
    size_t best = 0;
    for (size_t i = 1; i < na; i++) if (a[ia + i] > a[ia + best]) best = i;
    return best;
}

/* (magnitude, phase) pairs to (re, im). */
EXPORT void VectorPolarToCartesian(float *a, size_t ia, size_t na, float *d, size_t id, size_t nd)
{
    size_t n = na < nd ? na : nd;
    for (size_t i = 0; i + 1 < n; i += 2)
    {
        float m = a[ia + i], p = a[ia + i + 1];
        d[id + i] = m * cosf(p);
        d[id + i + 1] = m * sinf(p);
    }
}

/* (re, im) pairs to (magnitude, phase). */
EXPORT void VectorCartesianToPolar(float *a, size_t ia, size_t na, float *d, size_t id, size_t nd)
{
    size_t n = na < nd ? na : nd;
    for (size_t i = 0; i + 1 < n; i += 2)
    {
        float re = a[ia + i], im = a[ia + i + 1];
        d[id + i] = sqrtf(re * re + im * im);
        d[id + i + 1] = atan2f(im, re);
    }
}

/* ---------- FFT ---------- */

typedef struct { int n; double *re, *im; } Fft;

static void complex_fft(double *re, double *im, int n, int inverse)
{
    for (int i = 1, j = 0; i < n; i++)
    {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j ^= bit;
        if (i < j)
        {
            double t = re[i]; re[i] = re[j]; re[j] = t;
            t = im[i]; im[i] = im[j]; im[j] = t;
        }
    }
    for (int len = 2; len <= n; len <<= 1)
    {
        double angle = 2 * M_PI / len * (inverse ? 1 : -1);
        double wr = cos(angle), wi = sin(angle);
        for (int i = 0; i < n; i += len)
        {
            double cr = 1, ci = 0;
            for (int k = 0; k < len / 2; k++)
            {
                double ur = re[i + k], ui = im[i + k];
                double vr = re[i + k + len / 2] * cr - im[i + k + len / 2] * ci;
                double vi = re[i + k + len / 2] * ci + im[i + k + len / 2] * cr;
                re[i + k] = ur + vr; im[i + k] = ui + vi;
                re[i + k + len / 2] = ur - vr; im[i + k + len / 2] = ui - vi;
                double nr = cr * wr - ci * wi;
                ci = cr * wi + ci * wr;
                cr = nr;
            }
        }
    }
}

static int next_pow2(int n) { int p = 1; while (p < n) p <<= 1; return p; }

EXPORT uintptr_t FFTInit(int n)
{
    Fft *f = calloc(1, sizeof(Fft));
    f->n = next_pow2(n);
    f->re = calloc((size_t)f->n, sizeof(double));
    f->im = calloc((size_t)f->n, sizeof(double));
    return (uintptr_t)f;
}

EXPORT void FFTDestroy(uintptr_t h)
{
    Fft *f = (Fft *)h;
    if (!f) return;
    free(f->re); free(f->im); free(f);
}

/* In place, packed: [0] DC, [1] Nyquist, then (re, im) of bins 1 .. n/2-1. Unscaled. */
EXPORT void FFTForwardReal(uintptr_t h, float *data, size_t offset, size_t count)
{
    Fft *f = (Fft *)h;
    int n = f->n;
    for (int i = 0; i < n; i++) { f->re[i] = i < (int)count ? data[offset + i] : 0; f->im[i] = 0; }
    complex_fft(f->re, f->im, n, 0);
    data[offset] = (float)f->re[0];
    data[offset + 1] = (float)f->re[n / 2];
    for (int k = 1; k < n / 2; k++)
    {
        data[offset + 2 * k] = (float)f->re[k];
        data[offset + 2 * k + 1] = (float)f->im[k];
    }
}

/* The inverse of FFTForwardReal, scaled by 1/n so the two give back the input. */
EXPORT void FFTInverseReal(uintptr_t h, float *data, size_t offset, size_t count)
{
    Fft *f = (Fft *)h;
    int n = f->n;
    f->re[0] = data[offset]; f->im[0] = 0;
    f->re[n / 2] = data[offset + 1]; f->im[n / 2] = 0;
    for (int k = 1; k < n / 2; k++)
    {
        f->re[k] = data[offset + 2 * k]; f->im[k] = data[offset + 2 * k + 1];
        f->re[n - k] = f->re[k]; f->im[n - k] = -f->im[k];
    }
    complex_fft(f->re, f->im, n, 1);
    for (int i = 0; i < n && i < (int)count; i++) data[offset + i] = (float)(f->re[i] / n);
}

/* ---------- resampler (linear interpolation, streaming) ---------- */

typedef struct { double step, pos; float last; int primed; } Resampler;

EXPORT uintptr_t ResamplerInit(int sourceRate, int destinationRate, int maxInputLength, double w)
{
    Resampler *r = calloc(1, sizeof(Resampler));
    r->step = (double)sourceRate / destinationRate;
    return (uintptr_t)r;
}

EXPORT uintptr_t ResamplerDestroy(uintptr_t h)
{
    free((Resampler *)h);
    return 0;
}

EXPORT int ResamplerGetMaxOutLen(uintptr_t h, int sourceLength)
{
    Resampler *r = (Resampler *)h;
    return (int)ceil((sourceLength + 1) / r->step) + 1;
}

/* Output sample k lies at input position pos; position -1 is the last sample of the previous call. */
EXPORT int ResamplerProcess(uintptr_t h, float *in, int inOffset, int inLength, float *out, int outOffset, int outLength)
{
    Resampler *r = (Resampler *)h;
    int written = 0;
    if (inLength <= 0) return 0;
    if (!r->primed) { r->last = in[inOffset]; r->primed = 1; }
    while (written < outLength && r->pos < inLength - 1)
    {
        int i = (int)floor(r->pos);
        double frac = r->pos - i;
        float a = i < 0 ? r->last : in[inOffset + i];
        float b = in[inOffset + i + 1];
        out[outOffset + written++] = (float)(a + (b - a) * frac);
        r->pos += r->step;
    }
    r->pos -= inLength;
    r->last = in[inOffset + inLength - 1];
    return written;
}

/* ---------- salience ---------- */

typedef struct
{
    float rate;
    int window, padded;
    float *windowFunction;
    double *re, *im;
    float *mag;
    int subtractCount;
    float crosstalkFactor;
    float rmsTotal, rmsMinusCrosstalk, loudness;
    float bandPowers[BANDS], bandLevels[BANDS];
} Salience;

EXPORT uintptr_t SalienceInit(float sampleRate, int windowSize)
{
    Salience *s = calloc(1, sizeof(Salience));
    s->rate = sampleRate;
    s->window = windowSize;
    s->padded = next_pow2(windowSize) * PAD;
    s->windowFunction = calloc((size_t)windowSize, sizeof(float));
    for (int i = 0; i < windowSize; i++) s->windowFunction[i] = 0.5f - 0.5f * cosf(2 * (float)M_PI * i / (windowSize - 1));
    s->re = calloc((size_t)s->padded, sizeof(double));
    s->im = calloc((size_t)s->padded, sizeof(double));
    s->mag = calloc((size_t)s->padded / 2 + 1, sizeof(float));
    s->crosstalkFactor = 1.0f;
    return (uintptr_t)s;
}

EXPORT void SalienceDestroy(uintptr_t h)
{
    Salience *s = (Salience *)h;
    if (!s) return;
    free(s->windowFunction); free(s->re); free(s->im); free(s->mag); free(s);
}

EXPORT float SalienceGetRmsMicTotal(uintptr_t h) { return ((Salience *)h)->rmsTotal; }
EXPORT float SalienceGetRmsMicMinusCrosstalk(uintptr_t h) { return ((Salience *)h)->rmsMinusCrosstalk; }
EXPORT float SalienceGetLoudnessEstimate(uintptr_t h) { return ((Salience *)h)->loudness; }

EXPORT void SalienceGetCriticalBandPowers(uintptr_t h, float *out, size_t offset, size_t count)
{
    for (size_t i = 0; i < count && i < BANDS; i++) out[offset + i] = ((Salience *)h)->bandPowers[i];
}

EXPORT void SalienceGetCriticalBandCompressedLevels(uintptr_t h, float *out, size_t offset, size_t count)
{
    for (size_t i = 0; i < count && i < BANDS; i++) out[offset + i] = ((Salience *)h)->bandLevels[i];
}

EXPORT void SalienceSetWindowFunction(uintptr_t h, float *in, size_t offset, size_t count)
{
    Salience *s = (Salience *)h;
    for (size_t i = 0; i < count && i < (size_t)s->window; i++) s->windowFunction[i] = in[offset + i];
}

EXPORT void SalienceGetWindowFunction(uintptr_t h, float *out, size_t offset, size_t count)
{
    Salience *s = (Salience *)h;
    for (size_t i = 0; i < count && i < (size_t)s->window; i++) out[offset + i] = s->windowFunction[i];
}

EXPORT void SalienceSetSubtractCount(uintptr_t h, int count) { ((Salience *)h)->subtractCount = count; }
EXPORT void SalienceSetCrosstalkCancelFactor(uintptr_t h, float value) { ((Salience *)h)->crosstalkFactor = value; }
EXPORT float SalienceGetCrosstalkCancelFactor(uintptr_t h) { return ((Salience *)h)->crosstalkFactor; }

static float magnitude_at(Salience *s, double frequency)
{
    double bin = frequency * s->padded / s->rate;
    int i = (int)floor(bin);
    if (i < 0 || i + 1 > s->padded / 2) return 0;
    double frac = bin - i;
    return (float)(s->mag[i] + (s->mag[i + 1] - s->mag[i]) * frac);
}

/*
 * As the scripts call it: saliences out (one per target frequency), the frame's samples, the
 * frame length, the game's own playback in the same frame (may be empty), the target frequencies.
 * The two last numbers are not used.
 */
EXPORT void SalienceCalculate(uintptr_t h,
    float *salienceOut, size_t outOffset, size_t outCount,
    float *samples, size_t sampleOffset, size_t sampleCount,
    float *playback, size_t playbackOffset, size_t playbackCount,
    float *frequencies, size_t frequencyOffset, size_t frequencyCount,
    int unused1, int unused2)
{
    Salience *s = (Salience *)h;
    int n = (int)(sampleCount < (size_t)s->window ? sampleCount : (size_t)s->window);
    double total = 0, windowSum = 0, before = 0, after = 0;
    for (int i = 0; i < s->padded; i++) { s->re[i] = 0; s->im[i] = 0; }
    /* The mic frame goes in the real part and the playback in the imaginary part: one transform
       gives both spectra. */
    for (int i = 0; i < n; i++)
    {
        double x = samples[sampleOffset + i];
        total += x * x;
        s->re[i] = x * s->windowFunction[i];
        if (playback && (size_t)i < playbackCount) s->im[i] = playback[playbackOffset + i] * s->windowFunction[i];
        windowSum += s->windowFunction[i];
    }
    s->rmsTotal = n > 0 ? (float)sqrt(total / n) : 0;
    complex_fft(s->re, s->im, s->padded, 0);
    /* A sine of amplitude A peaks at A * windowSum / 2. The playback's magnitude times the
       crosstalk cancel factor is taken off the mic's (spectral subtraction), so the game's own
       sound heard by the mic is neither scored nor counted in the level left after it. */
    double scale = windowSum > 0 ? 2.0 / windowSum : 0;
    for (int k = 0; k <= s->padded / 2; k++)
    {
        int m = (s->padded - k) % s->padded;
        double mic = hypot(s->re[k] + s->re[m], s->im[k] - s->im[m]) / 2;
        double played = hypot(s->re[k] - s->re[m], s->im[k] + s->im[m]) / 2;
        double left = mic - s->crosstalkFactor * played;
        if (left < 0) left = 0;
        before += mic * mic;
        after += left * left;
        s->mag[k] = (float)(left * scale);
    }
    s->rmsMinusCrosstalk = before > 0 ? (float)(s->rmsTotal * sqrt(after / before)) : 0;

    size_t targets = outCount < frequencyCount ? outCount : frequencyCount;
    for (size_t t = 0; t < targets; t++)
    {
        double f = frequencies[frequencyOffset + t], weight = 1, sum = 0;
        for (int harmonic = 1; harmonic <= HARMONICS; harmonic++, weight *= 0.8)
            sum += weight * magnitude_at(s, f * harmonic);
        salienceOut[outOffset + t] = (float)sum;
    }

    double low = 50, high = s->rate / 2, loudness = 0;
    for (int b = 0; b < BANDS; b++)
    {
        double from = low * pow(high / low, (double)b / BANDS), to = low * pow(high / low, (double)(b + 1) / BANDS);
        int k0 = (int)ceil(from * s->padded / s->rate), k1 = (int)floor(to * s->padded / s->rate);
        double power = 0;
        for (int k = k0; k <= k1 && k <= s->padded / 2; k++) power += (double)s->mag[k] * s->mag[k] / PAD;
        s->bandPowers[b] = (float)power;
        s->bandLevels[b] = (float)pow(power, 0.3);
        loudness += s->bandLevels[b];
    }
    s->loudness = (float)loudness;
}

/* The profiler hooks of the native side: nothing is profiled here. */
EXPORT void ProfilerSetFunctions(void *begin, void *end) { }
