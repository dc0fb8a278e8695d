/*
 * Measures how long a piece of code takes with a Stopwatch and logs the minimum, average and
 * maximum in milliseconds once a set number of runs has been counted. Each Start must be paired
 * with StopMeasurement, which adds the elapsed ticks to the totals. The report fires when the run
 * count reaches executionsToRefreshReport, after which all statistics reset. BenchmarkTimer<T>
 * also tracks the smallest and largest values of a data item passed to Start, and adds them to the
 * report through ExtraData.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BenchmarkTimerBase
{
    private readonly string name;
    private readonly int executionsToRefreshReport;

    private int executionCount;

    private readonly Stopwatch benchmark = new Stopwatch();

    public BenchmarkTimerBase(string name, int executionsToRefreshReport)
    {
        this.name = name;
        this.executionsToRefreshReport = executionsToRefreshReport;
        // Reset is virtual, so this call runs the derived override before the derived constructor
        // has stored minInit and maxInit.
        Reset();
    }

    protected virtual void Reset()
    {
        executionCount = 0;
        totalTicks = 0;
        minTicks = long.MaxValue;
        maxTicks = long.MinValue;
    }

    public void Start()
    {
        benchmark.Start();
    }

    public void StopMeasurement()
    {
        benchmark.Stop();
        var ticks = benchmark.ElapsedTicks;
        // The stopwatch is cleared after each run, so each measurement covers only one Start/Stop
        // pair.
        benchmark.Reset();

        totalTicks += ticks;
        minTicks = Math.Min(ticks, minTicks);
        maxTicks = Math.Max(ticks, maxTicks);
        executionCount++;

        if (executionCount == executionsToRefreshReport)
        {
            // Stopwatch.Frequency / 1000 is the number of ticks per millisecond, using integer
            // division. At 10,000,000 ticks per second that is 10,000, so 25,000 ticks reads as
            // 2.5 ms.
            Func<long, double> ms = elapsed => elapsed / (double)(Stopwatch.Frequency / 1000);
            // The average divides the total ticks with integer division, which drops any leftover
            // ticks before the value is converted to milliseconds.
            Debug.Log($"\n{name}: statistics over {executionsToRefreshReport} executions:\n\t- min:     {ms(minTicks)} ms\n\t- average: {ms(totalTicks / executionsToRefreshReport)} ms\n\t- max:     {ms(maxTicks)} ms\n{ExtraData()}\n");
            Reset();
        }
    }

    protected virtual string ExtraData() => string.Empty;

    private long totalTicks;
    private long minTicks;
    private long maxTicks;
}

public class BenchmarkTimer<T> : BenchmarkTimerBase where T : IComparable
{
    private readonly T minInit;
    private readonly T maxInit;

    private T min;
    private T max;

    public BenchmarkTimer(string name, int executionsToRefreshReport, T minInit, T maxInit) : base(name, executionsToRefreshReport)
    {
        this.minInit = minInit;
        this.maxInit = maxInit;
        // Reset is called again here because the call from the base constructor ran while minInit
        // and maxInit still held default values.
        Reset();
    }

    /// <summary>
    /// The data value is compared against the running min and max before timing starts, so the
    /// comparison is not included in the measurement.
    /// </summary>
    public void Start(T data)
    {
        if (data.CompareTo(min) < 0)
            min = data;
        if (data.CompareTo(max) > 0)
            max = data;
        Start();
    }

    protected override void Reset()
    {
        base.Reset();
        min = minInit;
        max = maxInit;
    }

    protected override string ExtraData() => $"Min value: {min}, max value: {max}";
}
