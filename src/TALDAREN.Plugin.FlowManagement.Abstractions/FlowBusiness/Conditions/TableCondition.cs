/*
 * Decides a transition by filtering a DataTable in the flow data on the configured column,
 * operator and constant. PropertyName has the form "Table.Column". An empty table part selects the
 * flow instance itself as the table; otherwise the named table of the ApplicationData DataSet is
 * used. Eval turns the constant into a literal for a DataTable filter expression and counts the
 * matching rows. It reports Valid only when exactly one row qualifies, before applying
 * NOTOperator.
 */
using System;
using System.Data;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.Xml.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions
{
    /// <summary>
    /// 数据表条件
    /// </summary>
    [Serializable]
    [DesignAttribute("数据表条件", "通过数据库表中数据比较判断结果",Visible =false)]
    public class TableCondition : BusinessCondition
    {
        private String _name;
        private PropertyOperator _op = PropertyOperator.Equal;
        /// <summary>
        /// Constant compared with the column; the string "null" in any case switches Eval to an Is
        /// Null or Is Not Null test.
        /// </summary>
        private object _value = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public TableCondition()
        {
            ExpressionMask = "{0}{1}{2}";
        }


        /// <summary>
        /// 表达式
        /// </summary>
        public override String Expression
        {
            get
            {
                return getExpression(new object[] { this._name, OperatorHelper.Operator(this._op), this._value });
            }
        }

        /// <summary>
        /// 选择流向
        /// </summary>
        /// <param name="args"> 处理流事件参数</param>
        /// <returns>条件计算的结果。</returns>
        public override ConditionResult Eval(ProcessflowEventArgs args)
        {
            string tablename = null;
            string colname = null;
            // The name must split into exactly two parts, so "Orders.Status" and ".Status" are
            // accepted, while "Status" and "a.b.c" throw.
            string[] names = _name.Split('.');
            if (names.Length != 2)
                throw new Exception("无法计算属性条件，原因：非法的属性名称");
            tablename = names[0];
            colname = names[1];

            DataTable table = null;
            DataColumn column = null;
            try
            {
                if (names[0].Length == 0)
                {
                    table = args.DataItems.FlowInstance as DataTable;
                }
                else
                    table = (args.DataItems.ApplicationData as DataSet).Tables[tablename];
                column = table.Columns[colname];
            }
            catch (Exception)
            {
                // Failures while resolving the table, such as a missing DataSet or table, are
                // rethrown as one exception that names the property.
                throw new Exception(String.Format("加载在流程的数据不存在属性({0})", this._name));
            }
            string value = null;
            string expression = null;
            if (_value.GetType() == typeof(string) && _value.ToString().ToLower() == "null")
            {
                // A null test can only express equality, so every other operator is rejected.
                if (_op != PropertyOperator.Equal && _op != PropertyOperator.NoEqual)
                {
                    throw new Exception("Null值只支持等于或不等于操作!");
                }
                string operator1 = this._op == PropertyOperator.Equal ? "" : "Not";
                expression = String.Format("{0} Is {1} Null", colname, operator1);
                // Select returns the rows that match the filter. The condition holds only if
                // exactly one row matches; zero rows or several rows give Invalid.
                if (table.Select(expression).Length == 1)
                {
                    return this.NOTOperator(ConditionResult.Valid);
                }
                else
                {
                    return this.NOTOperator(ConditionResult.Invalid);
                }
            }
            // Literals follow the column type. Dates are wrapped in #, while strings and booleans
            // are put in quotes with embedded quotes doubled, so O'Brien becomes 'O''Brien'. Other
            // types are inserted as plain text.
            if (column.DataType.Equals(typeof(DateTime)))
            {
                value = String.Format("#{0}#", this._value);
            }
            if (column.DataType.Equals(typeof(string)) || column.DataType.Equals(typeof(bool)))
            {
                value = String.Format("'{0}'", this._value.ToString().Replace("'", "''"));
            }
            if (value == null)
            {
                value = this._value.ToString();
            }
            if (this._op == PropertyOperator.包含)
            {
                // The contains operator becomes a LIKE pattern around the quoted constant,
                // whatever the column type.
                expression = String.Format("{0} like '%{1}%'", colname, _value.ToString().Replace("'", "''"));
            }
            else
            {
                expression = String.Format("{0} {1} {2}", colname, OperatorHelper.Operator(this._op), value);
            }
            // COUNT over the column counts rows that pass the filter and have a non-null value in
            // that column. As with the null test, only a count of exactly one is Valid.
            if ((int)table.Compute(String.Format("COUNT({0})", colname), expression) == 1)
            {
                return this.NOTOperator(ConditionResult.Valid);
            }
            else
            {
                return this.NOTOperator(ConditionResult.Invalid);
            }
        }

        /// <summary>
        /// 属性名称
        /// </summary>
        [DesignAttribute("属性名称", "属性名称")]
        public String PropertyName
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
            }
        }

        /// <summary>
        /// 属性判断操作。
        /// </summary>
        [DesignAttribute("比较符", "属性判断操作符")]
        public PropertyOperator Operator
        {
            get
            {
                return _op;
            }
            set
            {
                if (_op != value)
                {
                    _op = value;
                }
            }
        }

        /// <summary>
        /// 判断属性值。
        /// </summary>
        [DesignAttribute("常量值", "属性判断条件的对比数值，支持DateTime,string,float,int,bool类型。")]
        public Object Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                }
            }
        }
    }
}
