/*
 * Small generic helpers: the DescriptionAttribute text of an enum value, a null-tolerant emptiness
 * test for sequences, and conversion of an int to text in another base.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALDALIN.Client.Infrastructure.Extension
{
    public static class GenericExtensions
    {
        public static string ToDescription<T>(this T value) where T : struct
        {
            // The struct constraint cannot restrict T to enums, so non-enum types are rejected at
            // run time.
            if (!typeof(T).IsEnum)
                throw new InvalidEnumArgumentException("This method only supports type of enum");

            var value_type = value.GetType();

            // Values with no declared name, such as an undefined number or a combined flags value,
            // give an empty string, as do names without a Description.
            if (Enum.GetName(value_type, value) != null)
            {
                var descriptionAttribute = Attribute
                    .GetCustomAttribute(value_type.GetField(Enum.GetName(value_type, value)),
                        typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (descriptionAttribute != null)
                    if (descriptionAttribute.Description != null)
                        return descriptionAttribute.Description;
            }

            return String.Empty;
        }

        public static bool AnyEx<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// Writes a whole number in another base (2 to 36), digits 0-9 then A-Z; 10000 in base 32 is "9OG".
        /// </summary>
        public static string ToOtherSystem(this int value, int radix)
        {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // Widening to long before Math.Abs keeps int.MinValue from overflowing; the sign is
            // added back at the end.
            long rest = Math.Abs((long)value);
            var text = new System.Text.StringBuilder();
            // The do-while emits at least one digit, so 0 gives "0".
            do
            {
                text.Insert(0, digits[(int)(rest % radix)]);
                rest /= radix;
            } while (rest > 0);
            return value < 0 ? "-" + text : text.ToString();
        }
    }
}
