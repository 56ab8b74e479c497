/*
 * Checks user-typed text for three kinds of settings: IPv4 addresses, IPv4 subnet masks, and
 * integers within an inclusive range. The methods are independent and share no state except the
 * fixed octet table. Each returns a ParameterValidationResult whose failure text formats a
 * ValidationMessages resource with the caller's label or parameter name. The checks run from
 * cheapest to strictest, so the first rule broken decides the message. Only ValidateIntegerValue
 * returns the parsed number on success.
 */
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Properties;
using System.Net;
using System.Net.Sockets;


namespace ConfigurationEditor.Application.Services;

internal class ValidationService : IValidationService
{
    /// <summary>
    /// Octet values allowed in a mask: each is a byte whose set bits form one run from the top bit
    /// down, e.g. 248 is 11111000.
    /// </summary>
    private readonly int[] _allowedOctet = [0, 128, 192, 224, 240, 248, 252, 254, 255];
    /// <summary>
    /// Accepts only IPv4 dotted-quad text; parameterName is used only inside the failure message.
    /// </summary>
    public ParameterValidationResult ValidateIpAddress(string input, string parameterName = "")
    {
        if (string.IsNullOrEmpty(input))
        {
            return ParameterValidationResult.Fail(string.Format(ValidationMessages.EmptyInput, parameterName)); 
        }

       
        // IPAddress.TryParse also accepts shortened forms such as "10.1" and IPv6 text, so the
        // address family and exactly three dots are required as well.
        if (!IPAddress.TryParse(input, out var addr) ||
            addr.AddressFamily != AddressFamily.InterNetwork || input.Count(c => c == '.') != 3)
        {
            return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormatValue, parameterName));
        }

        return ParameterValidationResult.Success();
    }


    public ParameterValidationResult ValidateSubnetMask(string input, string parameterName)
    {
        if (string.IsNullOrEmpty(input))
        {
            return ParameterValidationResult.Fail(
                string.Format(ValidationMessages.SubnetMaskEmpty, parameterName)
            );
        }

        // Проверяем, есть ли пробелы или табуляция
        if (input.Any(char.IsWhiteSpace))
        {
            return ParameterValidationResult.Fail(
                string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                ValidationMessages.SubnetMaskInvalid
            );
        }

        // Splitting on dots must give exactly four parts, so "255.255.0" and "255.255.0.0.0" fail
        // here.
        string[] parts = input.Trim().Split('.');
        if (parts.Length != 4)
        {
            return ParameterValidationResult.Fail(
                string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                ValidationMessages.SubnetMaskInvalid
            );
        }

        var octetsInt = new int[4];
        for (var i = 0; i < 4; i++)
        {
            // NumberStyles.None with the invariant culture allows digits only, so signs, spaces
            // and empty parts such as in "255..0.0" fail to parse, and so does a number too large
            // for int.
            if (!int.TryParse(
                    parts[i],
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out octetsInt[i]
                ))
            {
                return ParameterValidationResult.Fail(
                    string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                    ValidationMessages.SubnetMaskInvalid
                );
            }

            // Values above 255, such as "256", parse but are rejected here.
            if (octetsInt[i] < 0 || octetsInt[i] > 255)
            {
                return ParameterValidationResult.Fail(
                    string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                    ValidationMessages.SubnetMaskInvalid
                );
            }
        }

        // Обрабатываем исключения
        if (octetsInt[0] == 0 && octetsInt[1] == 0 && octetsInt[2] == 0 && octetsInt[3] == 0)
        {
            // The all-zero mask is accepted before the octet and bit checks run.
            return ParameterValidationResult.Success();
        }

        // The all-ones mask is accepted in the same way.
        if (octetsInt[0] == 255 && octetsInt[1] == 255 && octetsInt[2] == 255 && octetsInt[3] == 255)
        {
            return ParameterValidationResult.Success();
        }

        // Проверка на каждый октет
        for (var i = 0; i < 4; i++)
        {
            var v = octetsInt[i];
            switch (v)
            {
                // Проверка, что октет входит в список допустимых
                case 0:
                case 255:
                    continue;
            }

            if (Array.IndexOf(_allowedOctet, v) < 0)
            {
                return ParameterValidationResult.Fail(
                    string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                    ValidationMessages.SubnetMaskInvalid
                );
            }
        }

        // Найдем индекс первого октета != 255
        var firstNon255 = Array.FindIndex(octetsInt, v => v != 255);

        // Если есть хотя бы один октет != 255, все позже должны быть строго 0
        if (firstNon255 >= 0)
        {
            for (var i = firstNon255 + 1; i < 4; i++)
            {
                if (octetsInt[i] != 0)
                {
                    return ParameterValidationResult.Fail(
                        string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                        ValidationMessages.SubnetMaskInvalid
                    );
                }
            }
        }

        // Проверяем, что маска продолжается ровно N единиц, потом ровно M нулей
        var raw = octetsInt[0] << 24 | octetsInt[1] << 16 | octetsInt[2] << 8 | octetsInt[3];
        var inv = ~raw; // Число, где 0-биты превращаются в 1
        if ((inv & (inv + 1)) != 0)
        {
            return ParameterValidationResult.Fail(
                string.Format(ValidationMessages.InvalidFormatValue, parameterName),
                ValidationMessages.SubnetMaskInvalid
            );
        }

        return ParameterValidationResult.Success();
    }

    
    /// <summary>
    /// Parses a whole number and checks that it lies in minValue..maxValue inclusive; on success
    /// the parsed value travels inside the result.
    /// </summary>
    public ParameterValidationResult ValidateIntegerValue(string input, int minValue, int maxValue, string label)
    {
        if (string.IsNullOrEmpty(input))
        {
            return ParameterValidationResult.Fail(string.Format(ValidationMessages.EmptyInput, label)); 
        }

        // int.TryParse with default styles would allow leading and trailing spaces, so whitespace
        // is rejected here first.
        if (input.Any(char.IsWhiteSpace))
        {
            return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormatValue, label)); 
        }

        // Parsing uses the current culture and accepts a leading sign; text beyond the int range
        // fails here as a format error rather than a range error.
        if (!int.TryParse(input, out var value))
        {
            return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormatValue, label));
        }

        // With a range of 1 to 247, both "0" and "248" give OutOfValueRange, formatted with the
        // label and both bounds.
        if (value < minValue || value > maxValue)
        {
            return ParameterValidationResult.Fail(
                string.Format(ValidationMessages.OutOfValueRange, label, minValue, maxValue)
             );
        }

        return ParameterValidationResult.Success(value);
    }
}
