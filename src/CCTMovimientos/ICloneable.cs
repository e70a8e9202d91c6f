/*
 * Declares a clone operation that returns its result typed as T.
 */
using System;

namespace Application.CCTMovimientos
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
