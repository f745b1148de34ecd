/*
 * Holds two integers; AddMethodToClass stores an offset and a character count.
 */
using System;

namespace Calrerix.Studio.Core.Code
{
    public struct Range
    {
        public readonly int Start, End;

        public Range(int start, int end)
        {
            Start = start;
            End = end;
        }
    }
}
