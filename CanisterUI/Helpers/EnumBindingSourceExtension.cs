/*
 * XAML markup extension that hands back the array of every value of the enum type it was built
 * with, for binding lists.
 */
using System;
using System.Windows.Markup;

namespace CanisterUI.Helpers
{
    public class EnumBindingSourceExtension: MarkupExtension
    {
        public Type EnumType { get; private set; }

        public EnumBindingSourceExtension(Type enumType)
        {
            // Checked here so ProvideValue never receives a non-enum type.
            if (null == enumType || !enumType.IsEnum) 
                throw new Exception("EnumType must not be null and of type Enum");
            
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetValues(this.EnumType);
        }
    }
}
