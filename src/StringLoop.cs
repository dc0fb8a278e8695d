using UnityEngine;

/// <summary>
/// Circular delay line with a fractional delay read-out.
/// </summary>
public class StringLoop
{
    public float[] buffer;
    public int windowSize;
    /// <summary>
    /// Amount of delayed (or look behind) values
    /// </summary>
    public int delay;
    /// <summary>
    /// Use : floatDelay in [0.0..1.0[
    ///       <value>0.0</value> no fraction value
    ///       <value>0.5</value> atleast half => inbetween of last and current 
    /// </summary>
    public float floatDelay;
    /// <summary>
    /// Weight on the newer sample. floatDelay weights the sample just before it.
    /// </summary>
    public float floatCounter;
    public int ptrCounter;
    public StringLoop()
    {
    }

    /// <summary>
    /// Allocate buffer with size
    /// </summary>
    /// <param name="size">Window size</param>
    public void Allocate(int size)
    {
        buffer = new float[size];
        windowSize = size;
        Clear();
    }
    public void Clear()
    {
        // Only the contents are cleared. ptrCounter and the delay settings keep their values.
        for (int i = 0; i != windowSize; i++)
        {
            buffer[i] = 0.0f;
        }
    }

    /// <summary>
    /// Set delay
    /// </summary>
    /// <param name="delay">Delay in samples, may be fractional.</param>
    public void Setdelay(float delay)
    {
        this.delay = (int)delay;
        floatDelay = delay - this.delay;
        // For example, a delay of 3.25 gives integer delay 3, floatDelay 0.25 and floatCounter
        // 0.75.
        floatCounter = 1.0f - floatDelay;
    }

    /// <summary>
    /// advance to next buffer position
    /// </summary>
    public void Next()
    {
        ptrCounter++;
        if (ptrCounter >= windowSize)
        {
            ptrCounter = 0;
        }
    }

    /// <summary>
    /// Calculate delayed pointer with wraparound: ptrCounter - delay
    /// </summary>
    public int GetDelayed()
    {
        // A single wrap is enough only while delay <= windowSize.
        int ptr = ptrCounter - delay;
        if (ptr < 0)
        {
            ptr = windowSize + ptr;
        }
        return ptr;
    }

    /// <summary>
    /// Get the value with the interpolated floatDelay
    /// </summary>
    public float Get()
    {
        int p1 = GetDelayed();
        int p2 = p1 - 1;
        if (p2 < 0)
            p2 = windowSize - 1;

        return floatCounter * buffer[p1] + floatDelay * buffer[p2];
    }
} // class StringLoop
