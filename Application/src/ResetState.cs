/*
 * Bit flags recording which presenters have reset; All is ProjecTreePresenterReset |
 * MainPresenterReset, that is 0b01 | 0b10 = 0b11.
 */
using System;

namespace Application;

[Flags]
internal enum ResetState
{
    None                    = 0b00,
    ProjecTreePresenterReset =  0b01,
    MainPresenterReset      =  0b10,
    All                     =  0b11
}
