/*
 * Lists time units alphabetically, so their numeric values don't follow unit size.
 */
namespace com.quararex.java
{
    public enum TimeUnit
    {
        DAYS,
        HOURS,
        MICROSECONDS,
        MILLISECONDS,
        MINUTES,
        NANOSECONDS,
        SECONDS
    }
}
