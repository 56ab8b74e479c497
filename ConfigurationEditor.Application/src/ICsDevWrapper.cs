/*
 * Declares every call the application makes into the native device library, mostly as pairs: one
 * taking a TCP/IP handle (CsDevTcp) and one taking a serial handle (CsDevRtu) used for USB
 * devices. A handle is first obtained through the out parameter of FindDeviceTcp or FindDeviceRtu.
 * It is then passed to the online checks, config reads and writes, single-parameter reads and
 * writes, and reboot. Whole configurations and parameter sets cross the boundary as JSON strings
 * in both directions, and config reads and reboots also take the device password. Converting a
 * local prg file and listing USB COM ports need no handle.
 */
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using System.Collections.Generic;

namespace ConfigurationEditor.Application
{
    /// <summary>
    /// Обертка над CsDevLib, позволяющая абстрагироваться от Avalonia при тестировании
    /// </summary>
    public interface ICsDevWrapper
    {
        /// <summary>
        /// Ping-запрос к устройству, доступному по TCP/IP
        /// </summary>
        int FindDeviceTcp(string ipAddress, int port, out CsDevTcp devTcp);

        /// <summary>
        /// Serial counterpart of FindDeviceTcp: probes the device at slaveId on serialPort with the
        /// given baud rate, parity, data bits and stop bits. It returns the handle in devRtu for
        /// the Rtu and Usb calls below.
        /// </summary>
        int FindDeviceRtu(string serialPort, int baud, byte parity, int dataBit, int stopBit, int slaveId, out CsDevRtu devRtu);

        /// <summary>
        /// Получить список USB COM-портов переключателя и Polymatic
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<ComPortInfo> GetAvailableJalmenexUsbDevices();

        /// <summary>
        /// Чтение конфигурации устройства, доступного по TCP/IP, в формате json
        /// </summary>
        string GetDeviceConfigTcp(CsDevTcp device, string password = "");

        /// <summary>
        /// Чтение конфигурации устройства, доступного по USB, в формате json
        /// </summary>
        string GetDeviceConfigUsb(CsDevRtu device, string password = "");

        /// <summary>
        /// Проверить, доступно ли устройство по TCP-соединению
        /// </summary>
        bool IsTcpDeviceOnline(CsDevTcp devTcp);

        /// <summary>
        /// Проверить, доступно ли устройство по USB-соединению
        /// </summary>
        bool IsRtuDeviceOnline(CsDevRtu devRtu);

        /// <summary>
        /// Перенести конфигурацию на устройство, доступное по TCP/IP
        /// </summary>
        /// <param name="devTcp">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="deviceConfigJson">Конфигурация устройства в json-формате</param>
        int ApplyDeviceConfigFromJsonTcp(CsDevTcp devTcp, string deviceConfigJson);

        /// <summary>
        /// Перенести конфигурацию на устройство, доступное по USB
        /// </summary>
        /// <param name="devRtu">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="deviceConfigJson">Конфигурация устройства в json-формате</param>
        int ApplyDeviceConfigFromJsonRtu(CsDevRtu devRtu, string deviceConfigJson);

        /// <summary>
        /// Перенести конфигурацию одного параметра на устройство, доступное по TCP/IP
        /// </summary>
        /// <param name="devTcp">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="parameterJson">Конфигурация устройства в json-формате</param>
        int WriteDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parameterJson);

        /// <summary>
        /// Перенести конфигурацию одного параметра на устройство, доступное по USB
        /// </summary>
        /// <param name="devRtu">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="parameterJson">Конфигурация устройства в json-формате</param>
        int WriteDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parameterJson);

        /// <summary>
        /// Прочитать параметры с устройства, доступного по TCP/IP 
        /// </summary>
        /// <param name="devTcp">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="parametersJson">Читаемые параметры в json-формате</param>
        string ReadDeviceParameterFromJsonTcp(CsDevTcp devTcp, string parametersJson);

        /// <summary>
        /// Прочитать параметры с устройства, доступного по USB
        /// </summary>
        /// <param name="devRtu">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="parametersJson">Читаемые параметры в json-формате</param>
        string ReadDeviceParameterFromJsonRtu(CsDevRtu devRtu, string parametersJson);

        /// <summary>
        /// Конвертировать prg-файл в формат json
        /// </summary>
        string ConvertLocalPrgFileToJson(string path);

        /// <summary>
        /// Перезагрузить устройство TCP/IP
        /// </summary>
        /// <param name="devTcp">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="password">Пароль устройства</param>
        int RebootDeviceTcp(CsDevTcp devTcp, string password = "");

        /// <summary>
        /// Перезагрузить устройство USB
        /// </summary>
        /// <param name="devRtu">Библиотечный C++ объект, содержащий хэндлер устройства</param>
        /// <param name="password">Пароль устройства</param>
        int RebootDeviceRtu(CsDevRtu devRtu, string password = "");
    }
}
