/*
 * Decides whether text typed into a numeric text box holds any character outside the set allowed
 * for its data type. The static constructor builds six character sets once, from digits, a minus
 * sign, the current culture's decimal separator and the exponent letters. FilterNumeric then picks
 * one set by data type and tests the text against it. Only which characters appear is checked, not
 * their order or count, so text such as "1-2" passes as a decimal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RentaZa.DAQami.Helpers 
{
    public static class TextBoxFilter
    {
        static TextBoxFilter()
        {
        char[] numberChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        // This is read once, on the class's first use, so a later change to the current culture
        // does not alter the sets. The separator is a string, and AddRange adds each of its
        // characters.
        string textBoxDecimal = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        List<char> decimalChars = new List<char>();
        List<char> unsignedDecimalChars = new List<char>();
        List<char> integerChars = new List<char>();
        List<char> unsignedIntegerChars = new List<char>();
        List<char> scientificNotationChars = new List<char>();
        List<char> unsignedScientificNotationChars = new List<char>();

        // The minus sign goes into the signed sets and also into the unsigned scientific notation
        // set, while the other two unsigned sets never get it.
        decimalChars.Add('-');
        integerChars.Add('-');
        scientificNotationChars.Add('-');
        unsignedScientificNotationChars.Add('-');
        decimalChars.AddRange(numberChars);
        unsignedDecimalChars.AddRange(numberChars);
        integerChars.AddRange(numberChars);
        unsignedIntegerChars.AddRange(numberChars);
        scientificNotationChars.AddRange(numberChars);
        unsignedScientificNotationChars.AddRange(numberChars);

        decimalChars.AddRange(textBoxDecimal);
        unsignedDecimalChars.AddRange(textBoxDecimal);
        scientificNotationChars.AddRange(textBoxDecimal);
        unsignedScientificNotationChars.AddRange(textBoxDecimal);

        // Both cases of the exponent letter are allowed, and only in the two scientific notation
        // sets.
        scientificNotationChars.Add('e');
        unsignedScientificNotationChars.Add('e');
        scientificNotationChars.Add('E');
        unsignedScientificNotationChars.Add('E');

        _allowedCharsDecimal                    = decimalChars.ToArray();
        _allowedCharsUnsignedDecimal            = unsignedDecimalChars.ToArray();
        _allowedCharsInteger                    = integerChars.ToArray();
        _allowedCharsUnsignedInteger            = unsignedIntegerChars.ToArray();
        _allowedCharsScientificNotation         = scientificNotationChars.ToArray();
        _allowedCharsUnsignedScientificNotation = unsignedScientificNotationChars.ToArray();

    }

    /// <summary>
    /// Returns true when the text should be rejected, that is, when at least one character is
    /// missing from the chosen set. Empty text returns false, and null text makes Any throw.
    /// </summary>
    internal static bool FilterNumeric(string text, TextBoxDataType textBoxDataType)
    {
        char[] allowedChars;
        switch (textBoxDataType)
        {
            case TextBoxDataType.Decimal:
                allowedChars = _allowedCharsDecimal;
                break;

            case TextBoxDataType.Integer:
                allowedChars = _allowedCharsInteger;
                break;

            case TextBoxDataType.UnsignedDecimal:
                allowedChars = _allowedCharsUnsignedDecimal;
                break;

            case TextBoxDataType.UnsignedInteger:
                allowedChars = _allowedCharsUnsignedInteger;
                break;

            case TextBoxDataType.UnsignedScientificNotation:
                allowedChars = _allowedCharsUnsignedScientificNotation;
                break;

            // Any value not matched above, including ScientificNotation itself, uses the signed
            // scientific notation set.
            default: // case TextBoxDataType.ScientificNotation
                allowedChars = _allowedCharsScientificNotation;
                break;
        }

        // we should reject anything that contains ANY invalid charaters
        if (text.Any(c => !allowedChars.Contains(c)))
        {
            return true;
        }

        return false;
    }
  
    /// <summary>
    /// Hardcoded list of allowed numeric chars
    /// </summary>
    private static readonly char[] _allowedCharsDecimal;
    private static readonly char[] _allowedCharsUnsignedDecimal;
    private static readonly char[] _allowedCharsInteger;
    private static readonly char[] _allowedCharsUnsignedInteger;
    private static readonly char[] _allowedCharsScientificNotation;
    private static readonly char[] _allowedCharsUnsignedScientificNotation;
  }
}
