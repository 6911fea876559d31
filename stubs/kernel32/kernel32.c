/* Stand-in for the two kernel32 functions that Talk2Wmi imports and Mono's own
   kernel32 lacks. Loaded with LD_PRELOAD (see README). */

int Wow64EnableWow64FsRedirection(int enable)
{
    return 1;
}

unsigned int SetThreadExecutionState(unsigned int flags)
{
    static unsigned int state;
    unsigned int previous = state;
    state = flags;
    return previous;
}
