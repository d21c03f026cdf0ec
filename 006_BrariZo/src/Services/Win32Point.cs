/*
 * A pair of 32-bit integer x and y coordinates held as public fields.
 */
using System;

namespace BrariZo.Services
{
    public struct Win32Point
    {
        public Int32 x;
        public Int32 y;
    };
}
