/*
 * Builds numbered calls that register a state event. The watched symbol and the event expression
 * become an assignment, and keywords in the rule's function syntax select a direction code and an
 * execution-time code. Each call uses the current Counter as both its argument and its Id, and the
 * counter then advances until ResetCounter is called.
 */
using System.Collections.Generic;
using ProcessCodeLexer;
using ProcessCodeReader;
using SumoModelTranslator;

namespace ProcessCodeTranslator.CALLEMEX
{
    internal class StateEventCall
    {
        private int Counter { get; set; }

        private Dictionary<string, string> _directions = new() {
            ["any"] = "0",
            ["upward"] = "1",
            ["downward"] = "-1"
        };

        private readonly Dictionary<string, string> _execTime = new() {
            ["never"] = "0",
            ["execute"] = "1",
            ["next"] = "2"
        };

        internal StateEventCall()
        {
            Counter = 0;
        }

        internal void ResetCounter()
        {
            Counter = 0;
        }

        internal StateEventFunctionCall ToModelCode (
            string symbol, string eventExpression, string ruleText, string block, string section)
        {
            var fc = new AssignmentBlock
            {
                CodeLocation = new CodeLocation(block, section),
                Parent = new EmptyParent(null)
            };

            symbol = ForLoopSurrounder.ZeroIndexCorrection(symbol);
            eventExpression = ForLoopSurrounder.ZeroIndexCorrection(eventExpression);
            var assignment = new SimpleAssignment(symbol, eventExpression)
            {
                Parent = fc
            };

            string direction = null;
            string execution = null;

            var rule = new Rule(ruleText);
            foreach (var part in rule.GetFunctionSyntaxParts())
            {
                // Each part is lowercased and tried against both tables; ??= keeps the first
                // match, so an earlier keyword wins over a later one of the same kind.
                var key = SourceCodeExtension.RegexArg.Match(part).Value.ToLower();
                direction ??= _directions.TryGetValue(key, out var d) ? d : null;
                execution ??= _execTime.TryGetValue(key, out var e) ? e : null;
            }

            var instanceName = "activateStateEvent";

            var sec = new StateEventFunctionCall(assignment, instanceName, "this", $"{Counter}", execution??"")
            {
                CodeLocation = fc.CodeLocation
            };

            // Post-increment: the first call gets Id "0", the next one "1".
            sec.Id = $"{Counter++}";
            // Absent keywords leave direction and execution as empty strings.
            sec.Direction = direction??"";

            return sec;
        }
    }
}
