/*
 * Evaluates a transition by reading a value from the process data and comparing it with either a
 * literal or another data value. Eval picks the object named by Parameter, or ApplicationData, and
 * can read a property from it by reflection. It gets the comparison value from getValueToCompare
 * and coerces the value it read toward that value's numeric or boolean type. It then derives a
 * compare result whose sign is matched against Operator to give Valid or Invalid, which finally
 * passes through NOTOperator. Expression only renders the same settings for display.
 */
using System;
using SYC.Flow.Kernel;
using SYC.Flow.Kernel.Enums;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness.Conditions
{
    /// <summary>
    /// 属性条件
    /// </summary>
    [DesignAttribute("属性条件", "通过参数属性或者应用数据属性来判断条件结果")]
    public class PropertyCondition : BusinessCondition
    {
        private PropertyOperator _op = PropertyOperator.Equal;
        private String _parameter;
        private String property;
        private String propertyToCompare;
        /// <summary>
        /// Literal comparison value held as text; getValueToCompare turns it into null, an int, a
        /// float or a string.
        /// </summary>
        private string _value = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public PropertyCondition()
        {
            ExpressionMask = "{0}.{1}{2}{3}";
        }

        /// <summary>
        /// 操作符
        /// </summary>
        [DesignAttribute("比较符", "属性的判断操作")]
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
        /// 参数名称
        /// </summary>
        [DesignAttribute("参数名", "流程参数名,如果为空的话就引用ApplicationData参数")]
        public String Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                // An empty name is stored as "ApplicationData". A Parameter that is never assigned
                // stays null, and Eval treats that case the same way by reading
                // DataItems.ApplicationData directly.
                if (string.IsNullOrEmpty(value))
                    value = "ApplicationData";
                if (_parameter != value)
                {
                    _parameter = value;
                }
            }
        }

        /// <summary>
        /// 属性名称
        /// </summary>
        [DesignAttribute("属性名", "属性名称,当属性为空时直接比较流程参数内的值。")]
        public String Property
        {
            get
            {
                return property;
            }
            set
            {
                if (property != value)
                {
                    property = value;
                }
            }
        }

        [DesignAttribute("常量值", "用于做比较的数值，支持DateTime,string,float,int,bool类型。")]
        public string Value
        {
            get { return this._value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                }
            }
        }



        /// <summary>
        /// 属性名称
        /// </summary>
        [Browsable(false)]
        [DesignAttribute("需要比较的值", "如果比较同一个对象的属性可以直接设置属性名，如果需要比较流程参数里面另外一个对象的属性的话，就通过Parameter.Property的形式表达.")]
        public String PropertyToCompare
        {
            get
            {
                return propertyToCompare;
            }
            set
            {
                if (propertyToCompare != value)
                {
                    propertyToCompare = value;
                }
            }
        }

        /// <summary>
        /// 获取表达式
        /// </summary>
        public override String Expression
        {
            get
            {
                // The fourth slot shows PropertyToCompare when it is set and the literal
                // otherwise. For example, Parameter "Order", Property "Amount" and Value "100"
                // render as Order.Amount, then the operator text, then 100.
                return getExpression(new Object[] { this.Parameter, this.Property, OperatorHelper.Operator(this.Operator), string.IsNullOrEmpty(this.PropertyToCompare) ? this.Value : this.PropertyToCompare });
            }
        }

        /// <summary>
        /// 计算属性表达式。计算流程实例的属性判断条件，并返回结果。
        /// </summary>
        /// <param name="args">参数</param>
        /// <returns>条件计算的结果。</returns>
        public override ConditionResult Eval(ProcessflowEventArgs args)
        {
            object item;
            if (string.IsNullOrEmpty(this.Parameter))
                item = args.DataItems.ApplicationData;
            else
                item = args.DataItems[this.Parameter];

            object propertyValue = null;

            // With no property name, the parameter object itself is compared.
            if (string.IsNullOrEmpty(Property))
            {
                propertyValue = item;
            }
            else
            {
                try
                {
                    // A missing or failing property is only written to the console, which leaves
                    // propertyValue null so the null handling below applies.
                    propertyValue = item.GetType().InvokeMember(Property, BindingFlags.GetProperty, null, item, null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            object valueToCompare = this.getValueToCompare(args);

            // Coercion is driven by the type of the comparison value. For an int, a null property
            // becomes 0 and an integral string becomes an int. A non-integral one switches both
            // sides to float, so Value "10" against 10.5 compares 10f with 10.5f.
            if (valueToCompare?.GetType() == typeof(int))
            {
                if (propertyValue == null)
                    propertyValue = 0;
                else
                {
                    int i;
                    if (int.TryParse(propertyValue.ToString(), out i))
                    {
                        propertyValue = i;
                    }
                    else
                    {
                        float j;
                        if (float.TryParse(valueToCompare.ToString(), out j))
                            valueToCompare = j;
                        if (float.TryParse(propertyValue.ToString(), out j))
                            propertyValue = j;
                    }
                }
            }
            else if (valueToCompare?.GetType() == typeof(float))
            {
                // For a float comparison value, a null property counts as 0f; unparsable text is
                // left as it is and handled by the fallbacks below.
                if (propertyValue == null)
                    propertyValue = 0f;
                else
                {
                    float j;
                    if (float.TryParse(propertyValue.ToString(), out j))
                    {
                        propertyValue = j;
                    }
                }
            }
            else if (valueToCompare?.GetType() == typeof(bool))
            {
                // Booleans arrive only through PropertyToCompare, because getValueToCompare never
                // parses the literal as a bool; a null property counts as false.
                if (propertyValue == null)
                    propertyValue = false;
                else
                {
                    bool v;
                    if (bool.TryParse(propertyValue.ToString(), out v))
                    {
                        propertyValue = v;
                    }
                }
            }

            int compareResult;
            // A null or non-comparable property is equal only to a null comparison value or to the
            // "IsNullOrWhiteSpace" keyword, and less than everything else.
            if (!(propertyValue is IComparable comparable))
            {
                if (valueToCompare == null || valueToCompare != null && valueToCompare.ToString() == "IsNullOrWhiteSpace")
                    compareResult = 0;
                else
                    compareResult = -1;
            }
            else if (Operator == PropertyOperator.包含)
            {
                // The contains check is a case-insensitive substring test on the two string forms.
                compareResult = valueToCompare != null && comparable.ToString().ToLower().Contains(valueToCompare.ToString().ToLower()) ? 0 : -1;
            }
            else if (valueToCompare != null && valueToCompare.ToString() == "IsNullOrWhiteSpace")
            {
                // The literal "IsNullOrWhiteSpace" is a keyword, not a value: it matches when the
                // property's text is blank.
                compareResult = (comparable.ToString().IsNullOrWhiteSpace() ? 0 : -1);
            }
            else if (valueToCompare != null && valueToCompare.ToString().Equals(comparable.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // Equal string forms, ignoring case, count as equal before any typed comparison,
                // so "ABC" equals "abc".
                compareResult = 0;
            }
            else if (comparable.GetType() == typeof(bool))
            {
                compareResult = comparable.ToString().ToLower().Equals(valueToCompare?.ToString().ToLower()) ? 0 : -1;
            }
            else
            {
                try
                {
                    // CompareTo throws for mismatched types, such as an int property against a
                    // string literal. The catch then reduces the test to case-insensitive text
                    // equality, which yields 0 or -1.
                    compareResult = comparable.CompareTo(valueToCompare);
                }
                catch (Exception ex)
                {
                    compareResult = comparable.ToString().ToLower().Equals(valueToCompare?.ToString().ToLower()) ? 0 : -1;
                }
            }

            //执行属性匹对。

            ConditionResult result = ConditionResult.Invalid;
            // Each fallback returns -1, so a mismatch counts as less than: not-equal, less-than
            // and less-or-equal all evaluate Valid for it.
            if (compareResult == 0)
            {
                // Zero satisfies equal, greater-or-equal, less-or-equal and contains; any operator
                // not listed in a branch leaves the result Invalid.
                if (this.Operator == PropertyOperator.等于 || this.Operator == PropertyOperator.大于等于 || this.Operator == PropertyOperator.小于等于 || this.Operator == PropertyOperator.包含)
                {
                    result = ConditionResult.Valid;
                }
            }
            else if (compareResult > 0)
            {
                if (this.Operator == PropertyOperator.不等于 || this.Operator == PropertyOperator.大于等于 || this.Operator == PropertyOperator.大于)
                {
                    result = ConditionResult.Valid;
                }
            }
            else if (compareResult < 0)
            {
                if (Operator == PropertyOperator.不等于 || Operator == PropertyOperator.小于 || Operator == PropertyOperator.小于等于)
                {
                    result = ConditionResult.Valid;
                }
            }
            //进行非运算。
            return this.NOTOperator(result);
        }
        /// <summary>
        /// 获取用于判断的数值。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected object getValueToCompare(ProcessflowEventArgs args)
        {
            //判断
            object result;
            // With no PropertyToCompare, the literal is parsed. "null" in any case gives null;
            // otherwise int is tried before float, so "5" gives 5, "5.5" gives 5.5f, and anything
            // else stays a string.
            if (string.IsNullOrEmpty(this.PropertyToCompare))
            {
                if (this.Value.ToString().ToLower() == "null")
                    result = null;
                else if (int.TryParse(this.Value, out int i))
                    result = i;
                else if (float.TryParse(this.Value, out float f))
                    result = f;
                else
                    result = this.Value;
            }
            else
            {
                object item = null;
                // A dot after the first character means the Parameter.Property form, and only the
                // first two segments are used, so "Order.Total.Net" reads Total from Order. A name
                // with no dot, or one starting with a dot, is looked up whole on ApplicationData.
                if (this.PropertyToCompare.IndexOf('.') > 0)
                {
                    String p = this.PropertyToCompare.Split('.')[0];
                    String pro = this.PropertyToCompare.Split('.')[1];
                    item = args.DataItems[p];
                    result = item.GetType().InvokeMember(pro, BindingFlags.GetProperty, null, item, null);
                }
                else
                {
                    item = args.DataItems.ApplicationData;
                    result = item.GetType().InvokeMember(this.PropertyToCompare, BindingFlags.GetProperty, null, item, null);
                }
            }
            return result;

        }
    }
}
