/*
 * Simulates a device's parameter store for tests. Eleven fixed MockPair entries, each an address
 * string and a value string, are held both as public fields and in _paramList, which refers to the
 * same objects. UpdateParameter(string) parses incoming JSON, picks one known category array and
 * passes its entries to the private UpdateParameter(JsonElement). That method writes the value
 * into the matching pair and then refreshes ParametersJson through
 * DeviceParametersMock.GetConfigJson. ExtractNewIpAddress reads back from ParametersJson with a
 * recursive search, so it only sees what was last assigned there. The connection members (Device,
 * RtuDevice, IsOnline, address and port) are plain state with no logic here.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using UniformResourceName;
using static System.Text.RegularExpressions.Regex;
using ConfigurationEditor.Application.Controllers;
namespace ConfigurationEditor.Application.CsDevMock;

/// <summary>
/// Represents the state of a mock device, including its connection status and
/// parameters.
/// </summary>
/// <remarks>The <see cref="MockDeviceState"/> class is used to simulate the behavior  of a device for testing
/// purposes. It maintains the state of the device, including its IP address,  COM port,
/// parameters, and online status. The parameters are stored in a simple key-value model,  allowing
/// for easy serialization to and from JSON.</remarks>
public class MockDeviceState
{
  /// <summary>
  /// Holds the same MockPair instances as the public Mock* fields, not copies, so a value written
  /// through the list is also visible through the field; lookups scan it in insertion order.
  /// </summary>
  private readonly List<MockPair> _paramList;
  /// <summary>
  /// Model for simple key-value pair of a device parameter
  /// </summary>
  public class MockPair
  {
    /// <summary>
    /// Adress in hex
    /// </summary>
    public string Address { get; set; }
    /// <summary>
    /// value as string
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Both strings are stored as given with no check; addresses are later compared by exact
    /// ordinal match, so "0x3000" and "0X3000" count as different.
    /// </summary>
    public MockPair(string address, string value)
    {
      Address = address;
      Value = value;
    }
  }
  /// <summary>
  /// Getsor and setter for the Device instance
  /// </summary>
  /// <remarks>This property provides access to a <see cref="CsDevTcp"/> instance, which is managed internally. The getter
  /// returns the current instance, while the setter initializes the instance with the provided value. Ensure that the
  /// assigned <see cref="CsDevTcp"/> instance is properly initialized with the necessary properties and methods before
  /// use.</remarks>
  public CsDevTcp Device { get; set; }
  /// <summary>
  /// Getter and setalso for the RtuDevice instance
  /// </summary>
  /// <remarks>The getter returns the current instance of <see cref="CsDevRtu"/>, while the setter allows
  /// replacing the instance with a new one. This property is useful for managing the lifecycle of the
  /// <see cref="CsDevRtu"/> object within the containing class.</remarks>
  public CsDevRtu RtuDevice { get; set; }
  /// <summary>
  /// Getter and Setter for a simple bool to indicate whether the connection is open
  /// </summary>
  public bool IsOnline { get; set; }
  /// <summary>
  /// Getter and Setter for the current Ip address as string
  /// </summary>
  public string CurrentIpAddress { get; set; } = string.Empty;
  /// <summary>
  /// Getter and Setter of for the current COM port as string
  /// </summary>
  public string CurrentComPort { get; set; } = string.Empty;
  /// <summary>
  /// Getter and Setter for the device parameters as JSON string
  /// </summary>
  public string ParametersJson { get; set; } = "{}";

  /// <summary>
  /// Addr param in Tcp-Modbus is 3000 => 0x3000
  /// </summary>
  public MockPair MockAddress = new("0x3000", "1");
  /// <summary>
  /// Timeout param in Tcp-Modbus is 3001 => 0x3001
  /// </summary>
  public MockPair MockTimeout = new("0x3001", "500");
  /// <summary>
  /// Baudrate param in Tcp-Modbus is 3002 => 0x3002
  /// </summary>
  public MockPair MockBaudrate = new("0x3002", "2");
  /// <summary>
  /// Parity param in Tcp-Modbus is 3003 => 0x3003
  /// </summary>
  public MockPair MockParity = new("0x3003", "0");
  /// <summary>
  /// Power param in Tcp-Modbus is 5000 => 0x5000
  /// </summary>
  public MockPair MockPower = new("0x5000", "24.0");
  /// <summary>
  /// Engine(RPM) param in Tcp-Modbus is 6000 => 0x6000
  /// </summary>
  public MockPair MockEngine = new("0x6000", "10.0");
  /// <summary>
  /// Power Factor param in Tcp-Modbus is 6001 => 0x6001
  /// </summary>
  public MockPair MockPowerFactor = new("0x6001", "0.95");
  /// <summary>
  /// Rated Current Cut Off param in Tcp-Modbus is 6002 => 0x6002
  /// </summary>
  public MockPair MockRatedCurrentCutOff = new("0x6002", "2");
  /// <summary>
  /// Temperature Compensation param in Tcp-Modbus is 6003 => 0x6003
  /// </summary>
  public MockPair MockTemperatureCompensation = new("0x6003", "-5");
  /// <summary>
  /// Nominal Superheat param in Tcp-Modbus is 6004 => 0x6004
  /// </summary>
  public MockPair MockNominalSuperheat = new("0x6004", "0");
  /// <summary>
  /// Duration param in Tcp-Modbus is 7000 => 0x7000
  /// </summary>
  public MockPair MockDuration = new("0x7000", "60");

  /// <summary>
  /// creates the mock state with the list of all mock parameters
  /// </summary>
  public MockDeviceState()
  {
    // The field initializers have already run before this body, so every entry is a non-null pair,
    // and the capacity of 11 matches the eleven fields listed. A new Mock* field can only be
    // updated if it is also added to this list.
    _paramList = new(11)
    {
      MockAddress, MockTimeout, MockBaudrate, MockParity, MockPower, MockEngine, MockPowerFactor,
      MockRatedCurrentCutOff, MockTemperatureCompensation, MockNominalSuperheat, MockDuration
    };
  }

  /// <summary>
  /// update the parameter in the _paramList. 
  /// Returns true when the parameter was updated, which ends the caller's loop.
  /// Returns false when the entry is not an object or could not be used.
  /// </summary>
  private bool UpdateParameter(JsonElement elem)
  {
    // Every failure below is thrown and caught at the end, which returns false, so the caller goes
    // on to the next entry. Non-object entries such as numbers, strings or arrays also return
    // false; only an applied entry returns true and stops the loop.
    try
    {
      if (elem.ValueKind == JsonValueKind.Object)
      {
        //first we need to check if the ModbusDesc is present in the object
        if (!elem.TryGetProperty("ModbusDesc", out var desc))
        {
          throw new Exception("ModbusDesc is not found");
        }
        //now we can get the Addr property from the ModbusDesc
        if(!desc.TryGetProperty("Addr", out var addr))
        {
          throw new Exception("Addr is not found");
        }
        // Check if the Addr is not null and not empty
        var address = addr.GetString();
        // GetString throws when Addr is not a JSON string, for example a number; that also lands
        // in the catch and the caller moves on to the next entry.
        if (string.IsNullOrEmpty(address))
        {
          throw new Exception("Addr is not valid");
        }
        // now we can search the address in _paramList 
        MockPair param = FindParameterValueByAddress(address);
        // Matching is exact and case-sensitive: Addr "0x6001" selects MockPowerFactor, while
        // "0x14" or "0X6001" finds nothing and the loop moves on with no change.
        if (param == null)
        {
          throw new Exception($"Parameter with address {address} is not found");
        }
        // now we can get the Value property from the object
        if (!elem.TryGetProperty("Value", out var value))
        {
          throw new Exception($"Value is not found for address {param.Address}");
        }
        //convert value to string
        string valueString = value.ToString();
        // JsonElement.ToString gives the string content for a JSON string and the raw text
        // otherwise, so a Value of 0.9 is stored as "0.9" and a Value of "abc" as "abc"; an empty
        // string is rejected here.
        if(string.IsNullOrEmpty(valueString))
        {
          throw new Exception($"Value is not valid for address {param.Address}");
        }
        // now we can update the value in the _paramList
        param.Value = valueString;
        // update the ParametersJson property with the new value
        ParametersJson = DeviceParametersMock.GetConfigJson(this);
        // we can exit the loop
        return true;
      }
    }
    catch (Exception ex)
    {
      //ignore the exception and continue with the next entry
      return false;
    }
    //continue
    return false;
  }
  /// <summary>
  /// Updates the first matching parameter in the <see cref="_paramList"/> with the value provided in the given JSON string.
  /// </summary>
  /// <remarks>
  /// The method expects the JSON structure to contain properties named "Unsigneds", "Signeds", "Floats", "FloatFixPoints", or "Strings",
  /// each of which holds an array of parameter objects.
  /// </remarks>
  /// <param name="parameterJson">
  /// A JSON-formatted string representing a collection of parameter category objects. Each category may contain a list of
  /// parameter objects with "ModbusDesc" and "Value" properties, corresponding to the entries in <see cref="_paramList"/> to
  /// be updated.
  /// </param>
  public void UpdateParameter(string parameterJson)
  {
    // Any parse error or other exception is swallowed, so malformed input leaves every value and
    // ParametersJson as they were.
    try
    {
      // Parse the input JSON string
      using JsonDocument mergingEntriesJson = JsonDocument.Parse(parameterJson);
      // Only one category is processed. The || chain stops at the first property found, in the
      // order Unsigneds, Signeds, Floats, FloatFixPoints, Strings, so when both Unsigneds and
      // Floats are present the Floats entries are never read. Within the chosen array, only
      // entries up to the first applied one are looked at.
      var root = mergingEntriesJson.RootElement;
      // If the root is an object, check for the known collections
      if (root.ValueKind == JsonValueKind.Object)
      {
        // Check for each known collection and iterate all entries;
        if (root.TryGetProperty("Unsigneds", out var elements)
          || root.TryGetProperty("Signeds", out elements)
          || root.TryGetProperty("Floats", out elements)
          || root.TryGetProperty("FloatFixPoints", out elements)
          || root.TryGetProperty("Strings", out elements))
        {
          //isElement must be an array type
          if (elements.ValueKind == JsonValueKind.Array)
          {
            //each element should have ModbusDesc and Value and we update the _paramList values from the current Device values
            foreach (var elem in elements.EnumerateArray())
            {
              //update the parameter in the _paramList
              if(UpdateParameter(elem))
              {
                // if the parameter is updated we can exit the loop
                break;
              }
            }
          }
        }
      }
    }
    catch { }
  }
  /// <summary>
  /// Reads the value of the parameter with address 0x14 from <see cref="ParametersJson"/>, or null if it cannot be found.
  /// </summary>
  public string? ExtractNewIpAddress()
  {
    // Reads ParametersJson, not _paramList, so the result reflects the last value assigned to that
    // property. With the default "{}" the search finds nothing and returns null. A parse failure,
    // or a non-string Addr or value that makes GetString throw, also yields null.
    try
    {
      using JsonDocument mergingEntriesJson = JsonDocument.Parse(ParametersJson);
      var root = mergingEntriesJson.RootElement;
      return FindParameterValueByAddress(root, "0x14");
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Linear scan that returns the first pair whose address equals targetAddress exactly, or null,
  /// which the caller turns into a thrown exception.
  /// </summary>
  private MockPair FindParameterValueByAddress(string targetAddress)
  {
    foreach (var param in _paramList)
    {
      if (string.CompareOrdinal(param.Address, targetAddress) == 0)
      {
        return param;
      }
    }
    //not found
    return null;
  }


  /// <summary>
  /// Recursively searches for a parameter value based on its address in a JSON structure.
  /// </summary>
  /// <remarks>This method navigates a JSON structure to locate a parameter by its address, which is identified
  /// in a "modbusInfo" object. It supports both camelCase and PascalCase property names for compatibility. The
  /// method uses depth-first traversal to explore nested objects and arrays.</remarks>
  /// <param name="element">The <see cref="JsonElement"/> representing the current JSON node being searched.</param>
  /// <param name="targetAddress">The address of the parameter to find, as a string. This must match the "address" property in the "modbusInfo"
  /// object (case-insensitive).</param>
  /// <returns>The value of the parameter associated with the specified address as a <see cref="string"/>, or <see
  /// langword="null"/> if no matching parameter is found.</returns>
  private string FindParameterValueByAddress(JsonElement element, string targetAddress)
  {
    // The search is depth-first: an object's own ModbusDesc or modbusInfo match is tried before
    // its properties are searched, and the first non-null result wins. A matching object with none
    // of the four value names is not a result, so the search continues into its children. Address
    // comparison here ignores case, unlike the _paramList lookup, so "0X14" matches "0x14".
    if (element.ValueKind == JsonValueKind.Object)
    {
      if (element.TryGetProperty("ModbusDesc", out var modbusInfo) || element.TryGetProperty("modbusInfo", out modbusInfo))
      {
        if (modbusInfo.TryGetProperty("Addr", out var addressElement) || modbusInfo.TryGetProperty("address", out addressElement))
        {
          if (string.Equals(addressElement.GetString(), targetAddress, StringComparison.OrdinalIgnoreCase))
          {
            if (element.TryGetProperty("Value", out var valueElement) || element.TryGetProperty("value", out valueElement) || element.TryGetProperty("DeviceValue", out valueElement)
              || element.TryGetProperty("deviceValue", out valueElement))
            {
              // A JSON null value gives null here and therefore counts as not found, so the search
              // goes on; a number value makes GetString throw rather than return its text.
              return valueElement.GetString();
            }
          }
        }
      }

      // Traverse all properties in the object
      foreach (var property in element.EnumerateObject())
      {
        var result = FindParameterValueByAddress(property.Value, targetAddress);
        if (result != null)
          return result;
      }
    }
    else if (element.ValueKind == JsonValueKind.Array)
    {
      foreach (var item in element.EnumerateArray())
      {
        var result = FindParameterValueByAddress(item, targetAddress);
        if (result != null)
          return result;
      }
    }

    // Reached for scalars, and for objects and arrays in which nothing matched.
    return null; // Address not found
  }
}
