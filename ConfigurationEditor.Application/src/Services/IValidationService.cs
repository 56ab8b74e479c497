/*
 * Validates user input for IP addresses, subnet masks and bounded integers, taking nullable text
 * plus a parameter name or label for the result.
 */
using ConfigurationEditor.Application.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationEditor.Application.Services
{
    internal interface IValidationService
    {
        ParameterValidationResult ValidateIpAddress(string? input, string parameterName);
        ParameterValidationResult ValidateSubnetMask(string? input, string parameterName);
        ParameterValidationResult ValidateIntegerValue(string? input, int minValue, int maxValue, string label);
    }
}
