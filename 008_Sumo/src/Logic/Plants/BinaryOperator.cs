/*
 * Six comparison operators; Less has value zero and is the default.
 */
namespace Sumo.Logic.Plants
{
    enum BinaryOperator { Less, LessOrEqual, Equal, GreaterOrEqual, Greater, NotEqual }
}
