/*
 * Two-value direction enum marked Obsolete, so any use raises a compiler warning.
 */
using System;

[Obsolete]
public enum DieDirection
{
    Forward,
    Backward,
}
