/*
 * Scalar kinds; Real has value zero and is the default.
 */
using System;
using Sumo.Logic.Plants;

namespace Sumo.Support.DataManipulation
{
    enum ScalarType { Real, Int, Dimension, String, Bool }
}
