/*
 * Wraps translated code between two C++ comment lines that mark an if block; it writes no
 * condition or braces of its own. It provides an empty namespace and no containers, and its loop
 * expressions are never assigned.
 */
using System.Collections.Generic;
using System.Text;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;

namespace ProcessCodeTranslator.CALLEMEX
{
    class IfBlockSurrounder : ICodeSurrounder
    {
        #region INamespaceProvider Members
        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return "";
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }
        #endregion

        #region ICodeSurrounder Members

        public int Level { get; private set; }

        public IList<LoopExpression> LoopExpressions { get; private set; }

        /// <summary>
        /// Reports true without creating anything.
        /// </summary>
        public bool CreateLoopExpressions()
        {
            return true;
        }

        /// <summary>
        /// Each marker is followed by "\n", and the body writes itself into the same builder
        /// between them.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            strBuilder.Append("// if block start");
            strBuilder.Append("\n");
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append("// if block end");
            strBuilder.Append("\n");
        }

        public string Indent()
        {
            return "";
        }

        public string IndentBody()
        {
            return "";
        }
        #endregion
    }
}
