/*
 * Editing parameters. The converter reads an IEC literal of a parameter's type (BOOL, the integer
 * types within their ranges, with '_' and 2#/8#/16# bases, REAL/LREAL, TIME as T#1h2m3s4ms, a typed
 * literal such as INT#5; STRING and types the editor does not know take any text). The validator
 * accepts an empty value, a literal of the type within the parameter's bounds, and for an input or
 * output channel a variable name; a default value must be empty or such a literal. The update
 * services store what the user typed (Build reports what is invalid) and answer the validator's
 * message, null when the text is valid. Rollback brings back the last saved parameters and
 * variables of a component.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text.RegularExpressions;
using AgentModel;
using FunctionalProgramming;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Application;

/// <summary>
/// Converts an editor text to a comparable value of the named IEC type, so the validator can check
/// both the literal and the bounds with one lookup.
/// </summary>
public interface IParameterValueConverter
{
    /// <summary>
    /// The value of the literal (bool, decimal, double, TimeSpan or the text), null when the text
    /// is no literal of the type.
    /// </summary>
    IComparable? Convert(string typeName, string text);
}

public interface IValidateParameterService
{
    /// <summary>
    /// Returns the message to show for the value, or null when the value is accepted.
    /// </summary>
    string? ValidateValue(Parameter parameter, string value);

    /// <summary>
    /// Same as ValidateValue, except that a default value may not name a variable.
    /// </summary>
    string? ValidateDefaultValue(Parameter parameter, string defaultValue);
}

public interface IUpdateParameterValueService
{
    /// <summary>
    /// Stores the typed value whether it is valid or not, and answers the validator's message for
    /// it.
    /// </summary>
    Task<string?> Handle(UpdateParameterValue c);
}

public interface IUpdateParameterDefaultValueService
{
    Task<string?> Handle(UpdateParameterDefaultValue c);
}

public interface IRollbackParameterChangesService
{
    /// <summary>
    /// Answers the component's parameters as they are after the rollback.
    /// </summary>
    Task<ImmutableArray<Parameter>> Handle(RollbackParameterChanges c);
}

internal sealed partial class ParameterValueConverter : IParameterValueConverter
{
    /// <summary>
    /// Kept as decimal because decimal holds every bound exactly, ulong.MaxValue included, so one
    /// comparison serves signed and unsigned types alike.
    /// </summary>
    private static readonly Dictionary<string, (decimal Min, decimal Max)> IntegerRanges = new(StringComparer.OrdinalIgnoreCase)
    {
        ["SINT"] = (sbyte.MinValue, sbyte.MaxValue), ["INT"] = (short.MinValue, short.MaxValue),
        ["DINT"] = (int.MinValue, int.MaxValue), ["LINT"] = (long.MinValue, long.MaxValue),
        ["USINT"] = (0, byte.MaxValue), ["UINT"] = (0, ushort.MaxValue), ["UDINT"] = (0, uint.MaxValue), ["ULINT"] = (0, ulong.MaxValue),
        ["BYTE"] = (0, byte.MaxValue), ["WORD"] = (0, ushort.MaxValue), ["DWORD"] = (0, uint.MaxValue), ["LWORD"] = (0, ulong.MaxValue)
    };

    public IComparable? Convert(string typeName, string text)
    {
        // Upper-casing the type lets the exact comparisons below, and the case-insensitive
        // dictionary, accept "int" as well as "INT".
        var type = typeName.Trim().ToUpperInvariant();
        var literal = text.Trim();
        // Strips a typed prefix only when it names this type and is not at position 0. For
        // example, "INT#16#7FFF" becomes "16#7FFF", which gives 32767. With "16#FF" the prefix
        // "16" is not a type name, so the text is kept for the radix parse.
        if (literal.IndexOf('#') is var hash and > 0 && string.Equals(literal[..hash], type, StringComparison.OrdinalIgnoreCase))
            literal = literal[(hash + 1)..];

        if (type == "BOOL")
            return literal.ToUpperInvariant() switch { "TRUE" or "1" => true, "FALSE" or "0" => false, _ => null };
        if (IntegerRanges.TryGetValue(type, out var range))
            return Integer(literal) is { } number && number >= range.Min && number <= range.Max ? number : null;
        if (type is "REAL" or "LREAL")
            return double.TryParse(literal.Replace("_", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var real)
                   && (type == "LREAL" || Math.Abs(real) <= float.MaxValue) ? real : null;
        if (type == "TIME")
            return Time(literal);
        // STRING and unknown types return the trimmed text itself, so any text is a literal for
        // them.
        return literal;
    }

    private static decimal? Integer(string literal)
    {
        var digits = literal.Replace("_", string.Empty);
        // A '#' left at this point marks a base prefix such as 2#, 8# or 16#. A typed prefix was
        // already removed by Convert.
        var sharp = digits.IndexOf('#');
        if (sharp < 0)
            return decimal.TryParse(digits, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number) ? number : null;
        // Rejects any other radix, and a '#' with no digits after it, as in "16#".
        if (!int.TryParse(digits[..sharp], out var radix) || radix is not (2 or 8 or 16) || sharp == digits.Length - 1)
            return null;
        try
        {
            // Based literals are read unsigned. For example, "2#1010" gives 10 and "16#FF_FF"
            // gives 65535 once the underscore is dropped.
            return System.Convert.ToUInt64(digits[(sharp + 1)..], radix);
        }
        catch (Exception exception) when (exception is FormatException or OverflowException or ArgumentException)
        {
            return null;
        }
    }

    private static TimeSpan? Time(string literal)
    {
        var match = TimeLiteral().Match(literal);
        if (!match.Success)
            return null;
        // Each matched part adds its amount in its own unit to a running total starting at zero.
        var time = TimeSpan.Zero;
        foreach (Capture part in match.Groups["part"].Captures)
        {
            // The unit is what remains after the leading digits and point are trimmed, and the
            // amount is the text before it. For "4ms", the unit is "ms" and the amount is 4.
            var unit = part.Value.TrimStart("0123456789.".ToCharArray()).ToLowerInvariant();
            var amount = double.Parse(part.Value[..^unit.Length], CultureInfo.InvariantCulture);
            time += unit switch
            {
                "d" => TimeSpan.FromDays(amount),
                "h" => TimeSpan.FromHours(amount),
                "m" => TimeSpan.FromMinutes(amount),
                "s" => TimeSpan.FromSeconds(amount),
                _ => TimeSpan.FromMilliseconds(amount)
            };
        }

        return time;
    }

    /// <summary>
    /// "ms" comes before "m" in the alternation, so "4ms" reads as milliseconds rather than 4
    /// minutes followed by a stray 's'. "T#1h2m3s4ms" gives four parts adding up to 1:02:03.004.
    /// </summary>
    [GeneratedRegex(@"^(?:T#|TIME#)?(?:(?<part>\d+(?:\.\d+)?(?:ms|d|h|m|s))_?)+$", RegexOptions.IgnoreCase)]
    private static partial Regex TimeLiteral();
}

internal sealed class ValidateParameterService(IParameterValueConverter converter) : IValidateParameterService
{
    public string? ValidateValue(Parameter parameter, string value)
    {
        var text = value.Trim();
        var definition = parameter.Definition;
        if (text.Length == 0)
            return null;
        // The literal is tried first, so for a BOOL channel "TRUE" counts as a value, not as a
        // variable name.
        if (converter.Convert(definition.TypeName, text) is { } literal)
            return CheckBounds(definition, literal);
        // Only the dotted-name form is checked here; whether such a variable exists is not looked
        // at.
        if (definition.IsChannel && IecTypes.IsVariableReference(text))
            return null;
        return definition.IsChannel
            ? $"\"{text}\" is neither a {definition.TypeName} value nor a variable name."
            : $"\"{text}\" is not a {definition.TypeName} value.";
    }

    public string? ValidateDefaultValue(Parameter parameter, string defaultValue)
    {
        var text = defaultValue.Trim();
        var definition = parameter.Definition;
        if (text.Length == 0)
            return null;
        return converter.Convert(definition.TypeName, text) is { } literal
            ? CheckBounds(definition, literal)
            : $"\"{text}\" is not a {definition.TypeName} value.";
    }

    private string? CheckBounds(ParameterDefinition definition, IComparable literal)
    {
        // Bounds are read with the same converter. A bound that is no literal of the type, or
        // whose value has another runtime type, is skipped. For STRING, the bounds compare as
        // text.
        if (definition.Min is { } min && converter.Convert(definition.TypeName, min) is { } lower
                                      && lower.GetType() == literal.GetType() && literal.CompareTo(lower) < 0)
            return $"The value is less than the minimum {min}.";
        if (definition.Max is { } max && converter.Convert(definition.TypeName, max) is { } upper
                                      && upper.GetType() == literal.GetType() && literal.CompareTo(upper) > 0)
            return $"The value is greater than the maximum {max}.";
        return null;
    }
}

internal sealed class UpdateParameterValueService(IRepositoryAgent<Parameter> parameters, IValidateParameterService validator)
    : IUpdateParameterValueService
{
    public async Task<string?> Handle(UpdateParameterValue c)
    {
        // The parameter is read before the change, since validation depends only on its
        // definition, which the change leaves alone.
        var parameter = (await parameters.Ask<Option<Parameter>>(new GetParameter(c.ParameterUId))).Unwrap();
        await parameters.Send(new ChangeParameter(c.ParameterUId, p => p.ChangeValue(c.Value)));
        // The value is already stored when the message returns, so an invalid text stays in the
        // parameter until it is corrected or rolled back.
        return validator.ValidateValue(parameter, c.Value);
    }
}

internal sealed class UpdateParameterDefaultValueService(IRepositoryAgent<Parameter> parameters, IValidateParameterService validator)
    : IUpdateParameterDefaultValueService
{
    public async Task<string?> Handle(UpdateParameterDefaultValue c)
    {
        var parameter = (await parameters.Ask<Option<Parameter>>(new GetParameter(c.ParameterUId))).Unwrap();
        await parameters.Send(new ChangeParameter(c.ParameterUId, p => p.ChangeDefaultValue(c.DefaultValue)));
        return validator.ValidateDefaultValue(parameter, c.DefaultValue);
    }
}

internal sealed class RollbackParameterChangesService : IRollbackParameterChangesService
{
    private readonly IRepositoryAgent<Parameter> _parameters;
    private readonly AgentModel.Contract.IAgent _variables;
    private readonly DomainEventHandler _variableChanged;

    public RollbackParameterChangesService(IRepositoryAgent<Parameter> parameters,
        [InjectAgent(InjectingAgentType.Repository)] AgentModel.Contract.IAgent variables,
        IDomainHandlers domainHandlers, IDomainEventHandler<VariableChanged> variableChangedHandler)
    {
        _parameters = parameters;
        _variables = variables;
        // Registering the handler gives the sender through which the VariableChanged event reaches
        // whoever shows the variable list.
        _variableChanged = domainHandlers.RegisterHandler(variableChangedHandler);
    }

    public async Task<ImmutableArray<Parameter>> Handle(RollbackParameterChanges c)
    {
        // Parameters and variables go back to their last saved state before the change is
        // announced. Open tabs are then told the variables changed.
        await _parameters.Send(new ChangeParameters(c.ComponentUId, p => p.Rollback()));
        await _variables.Send(new RestoreSavedVariables(c.ComponentUId));
        await _variableChanged.Send(new VariableChanged(c.ComponentUId));
        // Asked after the writes were sent, so the answer already holds the rolled-back values.
        return await _parameters.Ask<ImmutableArray<Parameter>>(new GetParameters(c.ComponentUId));
    }
}
