/*
 * Decides a transition by running an XPath query over an XML document held in the flow data under
 * Parameter. Eval reads the document and, if Prefix is set, registers it for namespace-qualified
 * paths. It reports Valid when the query selects at least one node, then applies NOTOperator.
 * Expression renders the same three settings for display.
 */
using System;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.Xml;
using System.Xml.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions
{
    /// <summary>
    /// XML条件
    /// </summary>
    [Serializable]
    [DesignAttribute("XML条件", "通过配置的XPath的求解结果判断条件",Visible =false)]
    public class XMLCondition : BusinessCondition
    {
        private String xPath;
        private String prefix;
        private String parameter;

        /// <summary>
        /// 构造函数
        /// </summary>
        public XMLCondition()
        {
            // With parameter "Order", prefix "ns" and path "//ns:Item", the expression reads
            // Order[ns:"//ns:Item"].Result>0.
            ExpressionMask = "{0}[{1}:\"{2}\"].Result>0";
        }

        /// <summary>
        /// 表达式
        /// </summary>
        public override String Expression
        {
            get
            {
                return getExpression(new object[] { this.parameter, this.prefix, this.xPath });
            }
        }

        /// <summary>
        /// 选择流向
        /// </summary>
        /// <param name="args"> 处理流事件参数</param>
        /// <returns>条件计算的结果。</returns>
        public override ConditionResult Eval(ProcessflowEventArgs args)
        {
            XmlDocument doc = args.DataItems[this.parameter] as XmlDocument;
            if (doc == null)
            {
                // Anything that is not already an XmlDocument is converted with ToString and
                // parsed, so the data item may also be XML text; a null item or malformed text
                // throws.
                doc = new XmlDocument();
                doc.LoadXml(args.DataItems[this.parameter].ToString());
            }
            if (this.prefix != null && this.prefix.Trim() != "")
            {
                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                // The namespace URI is whatever the root element declares for the prefix;
                // GetNamespaceOfPrefix returns an empty string when the prefix is not declared
                // there.
                nsm.AddNamespace(this.prefix, doc.DocumentElement.GetNamespaceOfPrefix(this.prefix));
                // Paths are evaluated with the root element as context, so a relative path such as
                // "Item" selects children of the root.
                if (doc.DocumentElement.SelectNodes(this.xPath, nsm).Count > 0)
                {
                    return this.NOTOperator(ConditionResult.Valid);
                }
                return this.NOTOperator(ConditionResult.Invalid);
            }
            else
            {
                // Without a prefix, a path that uses a prefixed name cannot be resolved, and
                // SelectNodes throws.
                if (doc.DocumentElement.SelectNodes(this.xPath).Count > 0)
                {
                    return this.NOTOperator(ConditionResult.Valid);
                }
                return this.NOTOperator(ConditionResult.Invalid);
            }
        }

        /// <summary>
        /// XPath
        /// </summary>
        [DesignAttribute("XPath", "XPath")]
        public String XPath
        {
            get
            {
                return xPath;
            }
            set
            {
                if (xPath != value)
                {
                    xPath = value;
                }
            }
        }

        /// <summary>
        /// 前缀
        /// </summary>
        [DesignAttribute("XML前缀", "XML前缀")]
        public String Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                if (prefix != value)
                {
                    prefix = value;
                }
            }
        }

        /// <summary>
        /// 流程参数
        /// </summary>
        [DesignAttribute("参数名", "用于存放XML Document流程参数的参数名称")]
        public String Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                if (parameter != value)
                {
                    parameter = value;
                }
            }
        }
    }
  
}
