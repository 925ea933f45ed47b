/*
 * Two broadcast kinds; Status has value zero and is the default.
 */
namespace Sumo.Support.EventArguments
{
    enum BroadCastType{Status,StatusTemp}
}
