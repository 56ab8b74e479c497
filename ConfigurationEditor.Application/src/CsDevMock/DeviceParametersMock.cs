/*
 * Builds the simulated controller's full parameter tree as one JSON text from a mock state object,
 * every time it is asked. GetConfigJson reads identity fields and the per-parameter Value/Address
 * pairs from that state and places them into a fixed template. It calls GetCurrentTime once per
 * build, so the clock parameter shows the moment of the call while every other literal stays
 * constant. Nothing is cached or stored between calls: two calls with the same state differ only
 * in the clock string, and a change to the state shows up in the next call.
 */
using System;
using System.Text.Json;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace ConfigurationEditor.Application.CsDevMock
{
    /// <summary>
    /// Static holder with no fields, so it keeps no state of its own between calls. Every value
    /// that can change comes in through the MockDeviceState argument or from the system clock.
    /// Callers can therefore call it repeatedly, and each result is built from scratch.
    /// </summary>
    public static class DeviceParametersMock
    {
        /// <summary>
        /// Produces the text placed in the "Value" of the real-time clock's DateTimes entry in
        /// GetConfigJson. It reads DateTime.Now, which is local time, not UTC. The result has the
        /// pattern weekday abbreviation, month abbreviation, two-digit day, 24-hour time with
        /// seconds, and four-digit year, all separated by single spaces.
        /// </summary>
        private static string GetCurrentTime()
        {
            // The invariant culture keeps the weekday and month abbreviations in English whatever
            // the current UI culture is, so they match the English-style literals used for
            // DefaultValue, MinValue and MaxValue in the template. The format uses "dd", so days
            // below ten come out zero-padded ("01"). The hand-written literals in the template use
            // an unpadded day ("1"), so text from this method and those literals is not
            // character-for-character alike for early days of the month.
            return DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the complete tree as a string and does not parse or check it. The root holds the
        /// identity fields and an Algorithm object, then a top-level "Catalogues" array. Every
        /// catalogue object carries the same key set: Name, AccessRights, a nested Catalogues array
        /// and thirteen typed arrays (Floats through Bools). Unused arrays are written as [] rather
        /// than left out. The engine branch nests four catalogue levels deep before reaching its
        /// parameters. Any state member read below must be non-null, or the interpolation throws
        /// before a string is returned.
        /// </summary>
        public static string GetConfigJson(MockDeviceState state)
        {
            // Derives the identifier that is written twice: as the root "ID" and as the Value of
            // the device IP entry in the network catalogue. string.Equals here is an exact
            // ordinal, case-sensitive comparison. Only an Id identical to the literal gets a
            // single "0" appended, which turns its last octet from 3 into 30. Any other Id,
            // including one that already ends in the appended digit, passes through unchanged.
            // Because Equals is called on Info.Id itself, a null Id throws a
            // NullReferenceException instead of reaching the template.
            var id = state.Device.Info.Id.Equals("192.168.1.3") ? state.Device.Info.Id + "0" : state.Device.Info.Id;
            // A verbatim interpolated string. Doubled braces produce literal JSON braces, doubled
            // quotes produce literal quotes, and single braces mark inserted expressions.
            // HasPasswd maps any non-zero HasPassword to true and zero to false. For example, 2
            // becomes "True" from bool.ToString and then "true" after ToLower, which is a valid
            // JSON literal. Each Mock* member supplies a Value written without quotes, so its
            // ToString text becomes the JSON number directly. Its Address is written inside quotes
            // as the ModbusDesc "Addr" string. In the enum parameters, only the "Selected" Value
            // comes from state; the Selected Label next to it is fixed text and does not follow
            // that Value. All other parameters, such as battery readings, bit masks, network mask,
            // gateway, NTP server and DHCP flag, are constants. Editing them means editing this
            // text directly. Any new parameter object must follow the same field layout as its
            // neighbours in the same typed array.
            return $@"{{
 ""Name"": ""{state.Device.Info.Name}"",
 ""FirmwareVersion"": ""{state.Device.Info.FirmwareVersion}"",
 ""FactoryNum"": ""{state.Device.Info.FactoryNumber}"",
 ""HasPasswd"": {(state.Device.Info.HasPassword != 0).ToString().ToLower()},
 ""ID"": ""{id}"",
 ""Algorithm"": {{
   ""Name"": ""{state.Device.Info.Algorithm.Name}"",
   ""Group"": ""{state.Device.Info.Algorithm.Group}"",
   ""Number"": ""{state.Device.Info.Algorithm.Number}"",
   ""Version"": ""{state.Device.Info.Algorithm.Version}""
 }},
 ""Catalogues"": [
   {{
     ""Name"": ""Журнал событий"",
     ""AccessRights"": ""READ_ONLY_ACCESS"",
     ""Catalogues"": [],
     ""Floats"": [],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [],
     ""Signeds"": [],
     ""Enums"": [],
     ""DateTimes"": [],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [],
     ""Streams"": [],
     ""IpAddrs"": [],
     ""Bools"": []
   }},
   {{
     ""Name"": ""Часы реального времени"",
     ""AccessRights"": ""READ_WRITE_ACCESS"",
     ""Catalogues"": [],
     ""Floats"": [],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [],
     ""Signeds"": [],
     ""Enums"": [],
     ""DateTimes"": [
       {{
         ""Name"": ""Текущая дата и время"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": ""{GetCurrentTime()}"",
         ""DefaultValue"": ""Mon Jan 1 00:00:00 2024"",
         ""MinValue"": ""Mon Jan 1 00:00:00 2000"",
         ""MaxValue"": ""Fri Dec 31 23:59:59 2099"",
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x1000"",
           ""SizeBytes"": 8
         }}
       }}
     ],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [],
     ""Streams"": [],
     ""IpAddrs"": [],
     ""Bools"": []
   }},
   {{
     ""Name"": ""Состояние батареи"",
     ""AccessRights"": ""READ_ONLY_ACCESS"",
     ""Catalogues"": [],
     ""Floats"": [
       {{
         ""Name"": ""Напряжение батареи"",
         ""AccessRights"": ""READ_ONLY_ACCESS"",
         ""Value"": 3.65,
         ""DefaultValue"": 3.3,
         ""MinValue"": 2.8,
         ""MaxValue"": 4.2,
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": ""В"",
         ""ModbusDesc"": {{
           ""Addr"": ""0x2000"",
           ""SizeBytes"": 4
         }}
       }}
     ],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [
       {{
         ""Name"": ""Уровень заряда"",
         ""AccessRights"": ""READ_ONLY_ACCESS"",
         ""Value"": 87,
         ""DefaultValue"": 100,
         ""MinValue"": 0,
         ""MaxValue"": 100,
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": ""%"",
         ""ModbusDesc"": {{
           ""Addr"": ""0x2001"",
           ""SizeBytes"": 2
         }}
       }}
     ],
     ""Signeds"": [],
     ""Enums"": [],
     ""DateTimes"": [],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [],
     ""Streams"": [],
     ""IpAddrs"": [],
     ""Bools"": []
   }},
   {{
     ""Name"": ""Modbus Slave"",
     ""AccessRights"": ""READ_WRITE_ACCESS"",
     ""Catalogues"": [],
     ""Floats"": [],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [
       {{
         ""Name"": ""Адрес устройства"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
        ""Value"": {state.MockAddress.Value},
         ""DefaultValue"": 1,
         ""MinValue"": 1,
         ""MaxValue"": 247,
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
          ""Addr"": ""{state.MockAddress.Address}"",
           ""SizeBytes"": 2
         }}
       }},
       {{
         ""Name"": ""Таймаут ответа"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": {state.MockTimeout.Value},
         ""DefaultValue"": 1000,
         ""MinValue"": 100,
         ""MaxValue"": 5000,
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": ""мс"",
         ""ModbusDesc"": {{
           ""Addr"": ""{state.MockTimeout.Address}"",
           ""SizeBytes"": 4
         }}
       }}
     ],
     ""Signeds"": [],
     ""Enums"": [
       {{
         ""Name"": ""Скорость передачи"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""EnumValue"": {{
           ""EntriesCount"": 5,
           ""Entries"": [
             {{ ""Label"": ""9600 bps"", ""Value"": 0 }},
             {{ ""Label"": ""19200 bps"", ""Value"": 1 }},
             {{ ""Label"": ""38400 bps"", ""Value"": 2 }},
             {{ ""Label"": ""57600 bps"", ""Value"": 3 }},
             {{ ""Label"": ""115200 bps"", ""Value"": 4 }}
           ],
           ""Default"": {{ ""Label"": ""9600 bps"", ""Value"": 0 }},
          ""Selected"": {{ ""Label"": ""38400 bps"", ""Value"": {state.MockBaudrate.Value} }}
         }},
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
          ""Addr"": ""{state.MockBaudrate.Address}"",
           ""SizeBytes"": 2
         }},
         ""EnumConverter"": {{
           ""EnumSize"": 2,
           ""MaxVal"": 4,
           ""MinVal"": 0,
           ""FirstStringIndex"": 100,
           ""IsNumericalEnum"": true
         }},
         ""EncodingCode"": 1251
       }},
       {{
         ""Name"": ""Четность"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""EnumValue"": {{
           ""EntriesCount"": 3,
           ""Entries"": [
             {{ ""Label"": ""Нет"", ""Value"": 0 }},
             {{ ""Label"": ""Четная"", ""Value"": 1 }},
             {{ ""Label"": ""Нечетная"", ""Value"": 2 }}
           ],
           ""Default"": {{ ""Label"": ""Нет"", ""Value"": 0 }},
          ""Selected"": {{ ""Label"": ""Нет"", ""Value"": {state.MockParity.Value} }}
         }},
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
          ""Addr"": ""{state.MockParity.Address}"",
           ""SizeBytes"": 2
         }},
         ""EnumConverter"": {{
           ""EnumSize"": 2,
           ""MaxVal"": 2,
           ""MinVal"": 0,
           ""FirstStringIndex"": 110,
           ""IsNumericalEnum"": false
         }},
         ""EncodingCode"": 1251
       }}
     ],
     ""DateTimes"": [],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [],
     ""Streams"": [],
     ""IpAddrs"": [],
     ""Bools"": []
   }},
   {{
     ""Name"": ""Измерение параметров сети"",
     ""AccessRights"": ""READ_WRITE_ACCESS"",
     ""Catalogues"": [],
     ""Floats"": [],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [],
     ""Signeds"": [],
     ""Enums"": [],
     ""DateTimes"": [],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [
       {{
         ""Name"": ""NTP сервер"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": ""de.pool.ntp.org"",
         ""DefaultValue"": ""pool.ntp.org"",
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x4000"",
           ""SizeBytes"": 64
         }},
         ""EncodingCode"": 1251
       }}
     ],
     ""Streams"": [],
     ""IpAddrs"": [
       {{
         ""Name"": ""IP адрес устройства"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": ""{id}"",
         ""DefaultValue"": ""192.168.1.1"",
         ""MinValue"": ""192.168.1.1"",
         ""MaxValue"": ""192.168.1.254"",
         ""DesiredView"": ""AS_IPV4"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x14"",
           ""SizeBytes"": 4
         }}
       }},
       {{
         ""Name"": ""Маска подсети"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": ""255.255.255.0"",
         ""DefaultValue"": ""255.255.255.0"",
         ""MinValue"": ""255.0.0.0"",
         ""MaxValue"": ""255.255.255.255"",
         ""DesiredView"": ""AS_IPV4"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x4101"",
           ""SizeBytes"": 4
         }}
       }},
       {{
         ""Name"": ""Шлюз по умолчанию"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": ""192.168.1.1"",
         ""DefaultValue"": ""192.168.1.1"",
         ""MinValue"": ""192.168.1.1"",
         ""MaxValue"": ""192.168.1.254"",
         ""DesiredView"": ""AS_IPV4"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x4102"",
           ""SizeBytes"": 4
         }}
       }}
     ],
     ""Bools"": [
       {{
         ""Name"": ""DHCP включен"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Value"": false,
         ""DefaultValue"": true,
         ""DesiredView"": ""AS_NONE"",
         ""Suffix"": """",
         ""ModbusDesc"": {{
           ""Addr"": ""0x4200"",
           ""SizeBytes"": 1
         }}
       }}
     ]
   }},
   {{
     ""Name"": ""Логика ПБР"",
     ""AccessRights"": ""READ_WRITE_ACCESS"",
     ""Catalogues"": [
       {{
         ""Name"": ""Настройки"",
         ""AccessRights"": ""READ_WRITE_ACCESS"",
         ""Catalogues"": [
           {{
             ""Name"": ""Технологические"",
             ""AccessRights"": ""READ_WRITE_ACCESS"",
             ""Catalogues"": [
               {{
                 ""Name"": ""Питание"",
                 ""AccessRights"": ""READ_WRITE_ACCESS"",
                 ""Catalogues"": [],
                 ""Floats"": [
                   {{
                     ""Name"": ""Напряжение питания"",
                     ""AccessRights"": ""READ_WRITE_ACCESS"",
                    ""Value"": {state.MockPower.Value},
                     ""DefaultValue"": 24.0,
                     ""MinValue"": 18.0,
                     ""MaxValue"": 30.0,
                     ""DesiredView"": ""AS_NONE"",
                     ""Suffix"": ""В"",
                     ""ModbusDesc"": {{
                      ""Addr"": ""{state.MockPower.Address}"",
                       ""SizeBytes"": 4
                     }}
                   }}
                 ],
                 ""FloatFixPoints"": [],
                 ""Unsigneds"": [],
                 ""Signeds"": [],
                 ""Enums"": [],
                 ""DateTimes"": [],
                 ""Dates"": [],
                 ""Times"": [],
                 ""Strings"": [],
                 ""Streams"": [],
                 ""IpAddrs"": [],
                 ""Bools"": []
               }},
               {{
                 ""Name"": ""Двигатель"",
                 ""AccessRights"": ""READ_WRITE_ACCESS"",
                 ""Catalogues"": [
                   {{
                     ""Name"": ""Номинальные параметры"",
                     ""AccessRights"": ""READ_WRITE_ACCESS"",
                     ""Catalogues"": [],
                     ""Floats"": [
                       {{
                         ""Name"": ""Номинальное значение (A)"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                        ""Value"": {state.MockEngine.Value},
                         ""DefaultValue"": 8.0,
                         ""MinValue"": 0.1,
                         ""MaxValue"": 10.0,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": ""A"",
                         ""ModbusDesc"": {{
                          ""Addr"": ""{state.MockEngine.Address}"",
                           ""SizeBytes"": 4
                         }}
                       }}
                     ],
                     ""FloatFixPoints"": [
                       {{
                         ""Name"": ""Коэффициент мощности"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": {state.MockPowerFactor.Value},
                         ""DefaultValue"": 0.85,
                         ""MinValue"": 0.1,
                         ""MaxValue"": 1.0,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""{state.MockPowerFactor.Address}"",
                           ""SizeBytes"": 4
                         }}
                       }}
                     ],
                     ""Unsigneds"": [
                       {{
                         ""Name"": ""Номинальная токовая отсечка"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                        ""Value"": {state.MockRatedCurrentCutOff.Value},
                         ""DefaultValue"": 2,
                         ""MinValue"": 1,
                         ""MaxValue"": 3,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                          ""Addr"": ""{state.MockRatedCurrentCutOff.Address}"",
                           ""SizeBytes"": 2
                         }}
                       }},
                       {{
                         ""Name"": ""Битовая маска 2 байта"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": 21577,
                         ""DefaultValue"": 21577,
                         ""MinValue"": 0,
                         ""MaxValue"": 65535,
                         ""DesiredView"": ""AS_BIN"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6306"",
                           ""SizeBytes"": 2
                         }}
                       }},
                       {{
                         ""Name"": ""Битовая маска 2 байта (READONLY)"",
                         ""AccessRights"": ""READ_ONLY_ACCESS"",
                         ""Value"": 1,
                         ""DefaultValue"": 1,
                         ""MinValue"": 0,
                         ""MaxValue"": 65535,
                         ""DesiredView"": ""AS_BIN"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6506"",
                           ""SizeBytes"": 2
                         }}
                       }},
                       {{
                         ""Name"": ""Битовая маска 4 байта"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": 1048575,
                         ""DefaultValue"": 1048575,
                         ""MinValue"": 0,
                         ""MaxValue"": 4294967295,
                         ""DesiredView"": ""AS_BIN"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6507"",
                           ""SizeBytes"": 4
                         }}
                       }},
                       {{
                         ""Name"": ""Битовая маска 8 байта"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": 281474976710655,
                         ""DefaultValue"": 281474976710655,
                         ""MinValue"": 0,
                         ""MaxValue"": 18446744073709551615,
                         ""DesiredView"": ""AS_BIN"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6508"",
                           ""SizeBytes"": 8
                         }}
                       }}
                     ],
                     ""Signeds"": [
                       {{
                         ""Name"": ""Температурная компенсация"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                        ""Value"": {state.MockTemperatureCompensation.Value},
                         ""DefaultValue"": 0,
                         ""MinValue"": -20,
                         ""MaxValue"": 20,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": ""°C"",
                         ""ModbusDesc"": {{
                          ""Addr"": ""{state.MockTemperatureCompensation.Address}"",
                           ""SizeBytes"": 2
                         }}
                       }}
                     ],
                     ""Enums"": [
                       {{
                         ""Name"": ""Номинальный перегрев"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""EnumValue"": {{
                           ""EntriesCount"": 3,
                           ""Entries"": [
                             {{ ""Label"": ""РТС"", ""Value"": 0 }},
                             {{ ""Label"": ""Термистор"", ""Value"": 1 }},
                             {{ ""Label"": ""Внешний сенсор"", ""Value"": 2 }}
                           ],
                           ""Default"": {{ ""Label"": ""РТС"", ""Value"": 0 }},
                          ""Selected"": {{ ""Label"": ""РТС"", ""Value"": {state.MockNominalSuperheat.Value} }}
                         }},
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                          ""Addr"": ""{state.MockNominalSuperheat.Address}"",
                           ""SizeBytes"": 2
                         }},
                         ""EnumConverter"": {{
                           ""EnumSize"": 2,
                           ""MaxVal"": 2,
                           ""MinVal"": 0,
                           ""FirstStringIndex"": 200,
                           ""IsNumericalEnum"": false
                         }},
                         ""EncodingCode"": 1251
                       }}
                     ],
                     ""DateTimes"": [
                       {{
                         ""Name"": ""Номинальное время активации"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": ""Sat Aug 10 10:00:00 2025"",
                         ""DefaultValue"": ""Sat Aug 10 10:00:00 2025"",
                         ""MinValue"": ""Mon Aug 1 00:00:00 2025"",
                         ""MaxValue"": ""Sun Oct 10 23:59:59 2025"",
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6005"",
                           ""SizeBytes"": 8
                         }}
                       }}
                     ],
                     ""Dates"": [],
                     ""Times"": [
                       {{
                         ""Name"": ""Время работы до обслуживания"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": ""180.00:00:00"",
                         ""DefaultValue"": ""180.00:00:00"",
                         ""MinValue"": ""0.00:00:00"",
                         ""MaxValue"": ""365.00:00:00"",
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6006"",
                           ""SizeBytes"": 8
                         }}
                       }}
                     ],
                     ""Strings"": [],
                     ""Streams"": [],
                     ""IpAddrs"": [],
                     ""Bools"": [
                       {{
                         ""Name"": ""Состояние РТС"",
                         ""AccessRights"": ""READ_ONLY_ACCESS"",
                         ""Value"": true,
                         ""DefaultValue"": false,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": """",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x6008"",
                           ""SizeBytes"": 1
                         }}
                       }}
                     ]
                   }},
                   {{
                     ""Name"": ""Полный ход"",
                     ""AccessRights"": ""READ_WRITE_ACCESS"",
                     ""Catalogues"": [],
                     ""Floats"": [],
                     ""FloatFixPoints"": [],
                     ""Unsigneds"": [
                       {{
                         ""Name"": ""Длительность полного хода"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                        ""Value"": {state.MockDuration.Value},
                         ""DefaultValue"": 60,
                         ""MinValue"": 10,
                         ""MaxValue"": 300,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": ""сек"",
                         ""ModbusDesc"": {{
                          ""Addr"": ""{state.MockDuration.Address}"",
                           ""SizeBytes"": 4
                         }}
                       }}
                     ],
                     ""Signeds"": [],
                     ""Enums"": [],
                     ""DateTimes"": [],
                     ""Dates"": [],
                     ""Times"": [],
                     ""Strings"": [],
                     ""Streams"": [],
                     ""IpAddrs"": [],
                     ""Bools"": []
                   }},
                   {{
                     ""Name"": ""Дожим"",
                     ""AccessRights"": ""READ_WRITE_ACCESS"",
                     ""Catalogues"": [],
                     ""Floats"": [],
                     ""FloatFixPoints"": [],
                     ""Unsigneds"": [
                       {{
                         ""Name"": ""Время дожима"",
                         ""AccessRights"": ""READ_WRITE_ACCESS"",
                         ""Value"": 5,
                         ""DefaultValue"": 3,
                         ""MinValue"": 0,
                         ""MaxValue"": 30,
                         ""DesiredView"": ""AS_NONE"",
                         ""Suffix"": ""сек"",
                         ""ModbusDesc"": {{
                           ""Addr"": ""0x8000"",
                           ""SizeBytes"": 2
                         }}
                       }}
                     ],
                     ""Signeds"": [],
                     ""Enums"": [],
                     ""DateTimes"": [],
                     ""Dates"": [],
                     ""Times"": [],
                     ""Strings"": [],
                     ""Streams"": [],
                     ""IpAddrs"": [],
                     ""Bools"": []
                   }}
                 ],
                 ""Floats"": [],
                 ""FloatFixPoints"": [],
                 ""Unsigneds"": [],
                 ""Signeds"": [],
                 ""Enums"": [],
                 ""DateTimes"": [],
                 ""Dates"": [],
                 ""Times"": [],
                 ""Strings"": [],
                 ""Streams"": [],
                 ""IpAddrs"": [],
                 ""Bools"": []
               }}
             ],
             ""Floats"": [],
             ""FloatFixPoints"": [],
             ""Unsigneds"": [],
             ""Signeds"": [],
             ""Enums"": [],
             ""DateTimes"": [],
             ""Dates"": [],
             ""Times"": [],
             ""Strings"": [],
             ""Streams"": [],
             ""IpAddrs"": [],
             ""Bools"": []
           }}
         ],
         ""Floats"": [],
         ""FloatFixPoints"": [],
         ""Unsigneds"": [],
         ""Signeds"": [],
         ""Enums"": [],
         ""DateTimes"": [],
         ""Dates"": [],
         ""Times"": [],
         ""Strings"": [],
         ""Streams"": [],
         ""IpAddrs"": [],
         ""Bools"": []
       }}
     ],
     ""Floats"": [],
     ""FloatFixPoints"": [],
     ""Unsigneds"": [],
     ""Signeds"": [],
     ""Enums"": [],
     ""DateTimes"": [],
     ""Dates"": [],
     ""Times"": [],
     ""Strings"": [],
     ""Streams"": [],
     ""IpAddrs"": [],
     ""Bools"": []
   }}
 ]
}}
";
        }
    }
}
