/*
 * Keeps one device's identity, firmware, algorithm, connection settings and parameter catalogue
 * tree, and fills them from another aggregate, a DeviceInfo or a bare DeviceParameters. Every fill
 * path and GetSnapshot deep-copies the algorithm and the parameter tree, so edits to one copy
 * never reach the other. The ToNative methods turn the current state into interop structures for
 * the command layer, and the TCP or RTU variant is chosen by ConnectionType. The reboot check
 * finds parameters in the tree by their Modbus address and compares the pending value with the
 * current IpAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.Converters;
using CsDevLibInterop = ConfigurationEditor.DeviceCommunication.CsDevLibInterop;
using MessageBus;

namespace ConfigurationEditor.Application.Domain
{
	/// <summary>
	/// Holds both network fields (IpAddress, Port) and serial fields (SerialPort through SlaveId)
	/// at once; ConnectionType decides which group ToNativeTcp or ToNativeRtu accepts.
	/// </summary>
	public class DeviceAggregate : AggregateBase
    {
        public string Name { get; set; } = string.Empty;

        public string FirmwareVersion { get; set; } = string.Empty;

        public string FactoryNumber { get; set; } = string.Empty;

        public bool HasPassword { get; set; }

        public string Id { get; set; } = string.Empty;

        public DeviceAlgorithm Algorithm { get; set; } = new DeviceAlgorithm();

        public DeviceParameters Parameters { get; set; } = new DeviceParameters();

        public ConnectionType ConnectionType { get; set; }

        public string IpAddress { get; set; } = string.Empty;

        public int Port { get; set; }

        public string SerialPort { get; set; } = string.Empty;

        public int Baud { get; set; }

        public byte Parity { get; set; }

        public int DataBit { get; set; }

        public int StopBit { get; set; }

        public int SlaveId { get; set; }
        /// <summary>
        /// GetSnapshot copies this flag, but none of the Fill methods sets it, so it keeps whatever
        /// value it already had.
        /// </summary>
        public bool IncompleteData { get; set; }

        /// <summary>
        /// Only ControllerType is set here; the other base state keeps the base class defaults.
        /// </summary>
        public DeviceAggregate(Type controllerType)
        {
            ControllerType = controllerType;
        }

        public DeviceAggregate(Guid componentUId, string instanceName,
            string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        /// <summary>
        /// Depends only on FactoryNumber, so an aggregate filled through FillWithDeviceParameters,
        /// which clears that field, always reports not ready.
        /// </summary>
        public bool IsReady => !string.IsNullOrEmpty(FactoryNumber);

        public override string ToString()
        {
            return $"{Name} (FW: {FirmwareVersion}, S/N: {FactoryNumber}, ID: {Id})";
        }

        /// <summary>
        /// Copies every field except IncompleteData; Algorithm and Parameters are rebuilt through
        /// the deep-copy helpers, so the two aggregates share no catalogue or parameter objects
        /// afterwards.
        /// </summary>
        public void FillFromAggregate(DeviceAggregate aggregate)
        {
            Name = aggregate.Name;
            FirmwareVersion = aggregate.FirmwareVersion;
            FactoryNumber = aggregate.FactoryNumber;
            HasPassword = aggregate.HasPassword;

            // Глубокое копирование алгоритма
            Algorithm = DeepCopyAlgorithm(aggregate.Algorithm);

            // Глубокое копирование параметров
            Parameters = DeepCopyParameters(aggregate.Parameters);

            ConnectionType = aggregate.ConnectionType;
            Id = aggregate.Id;

            IpAddress = aggregate.IpAddress;
            Port = aggregate.Port;

            SerialPort = aggregate.SerialPort;
            Baud = aggregate.Baud;
            Parity = aggregate.Parity;
            DataBit = aggregate.DataBit;
            StopBit = aggregate.StopBit;
            SlaveId = aggregate.SlaveId;
        }

        /// <summary>
        /// Works the same way as FillFromAggregate, but reads from a DeviceInfo; a null Algorithm
        /// or Parameters on the source becomes a fresh default object rather than null.
        /// </summary>
        public void FillWithDeviceInfo
			(DeviceInfo deviceInfo)
        {
            Name = deviceInfo.Name;
            FirmwareVersion = deviceInfo.FirmwareVersion;
            FactoryNumber = deviceInfo.FactoryNumber;
            HasPassword = deviceInfo.HasPassword;

            // Глубокое копирование алгоритма
            Algorithm = DeepCopyAlgorithm(deviceInfo.Algorithm);

            // Глубокое копирование параметров
            Parameters = DeepCopyParameters(deviceInfo.Parameters);

            ConnectionType = deviceInfo.ConnectionType;
            Id = deviceInfo.Id;

            IpAddress = deviceInfo.IpAddress;
            Port = deviceInfo.Port;

            SerialPort = deviceInfo.SerialPort;
            Baud = deviceInfo.Baud;
            Parity = deviceInfo.Parity;
            DataBit = deviceInfo.DataBit;
            StopBit = deviceInfo.StopBit;
            SlaveId = deviceInfo.SlaveId;
        }

        /// <summary>
        /// A bare parameter set has no factory number or connection data, so those fields are reset
        /// to empty, zero or ConnectionType.Unknown, and the device name and ID come from the
        /// parameter set itself.
        /// </summary>
        public void FillWithDeviceParameters(DeviceParameters devParam)
		{
			Name = devParam.DeviceName;
			FirmwareVersion = devParam.FirmwareVersion;
			FactoryNumber = string.Empty;
			HasPassword = devParam.HasPassword;

			// Глубокое копирование алгоритма
			Algorithm = DeepCopyAlgorithm(devParam.Algorithm);

			// Глубокое копирование параметров
			Parameters = DeepCopyParameters(devParam);

			ConnectionType = ConnectionType.Unknown;
			Id = devParam.DeviceId;

			IpAddress = string.Empty;
			Port = 0;

			SerialPort = string.Empty;
			Baud = 0;
			Parity = 0;
			DataBit = 0;
			StopBit = 0;
			SlaveId = 0;
		}

		// ==============================
		// Основные преобразования
		// ==============================

		/// <summary>
		/// Преобразует агрегат в структуру для командного уровня.
		/// </summary>
		public CsDevLibInterop.CsDevInfo ToNativeInfo(DeviceAggregate agg)
		{
			// Reads from the agg argument, not from this; the TCP and RTU converters pass this, so
			// both paths convert the same object.
			var info = CsDevLibInterop.CsDevInfo.Create();

            // Name, firmware and factory number each go into a 32-byte UTF-8 field, and the ID
            // field below is given 64 bytes.
            info.NameBytes = FixedStringConverter.ToUtf8Bytes(agg.Name, 32);
            info.FirmwareVersionBytes = FixedStringConverter.ToUtf8Bytes(agg.FirmwareVersion, 32);
            info.FactoryNumberBytes = FixedStringConverter.ToUtf8Bytes(agg.FactoryNumber, 32);
            
            // Алгоритм
            info.Algorithm = agg.Algorithm.ToNative();

            // Пароль
            info.HasPassword = agg.HasPassword ? (byte)1 : (byte)0;

            // ID
			info.IdBytes = FixedStringConverter.ToUtf8Bytes(agg.Id, 64);

			return info;
		}

		/// <summary>
		/// Преобразует устройство типа TCP в структуру для командного уровня.
		/// </summary>
		public CsDevLibInterop.CsDevTcp ToNativeTcp()
		{
			// Only a TCP device may be converted; an RTU or Unknown device throws
			// InvalidOperationException instead of producing a structure with empty network
			// fields.
			if (this.ConnectionType != ConnectionType.TCP)
				throw new InvalidOperationException($"Устройство - {ConnectionType}, нельзя привести к CsDevTcp.");

			var tcp = CsDevLibInterop.CsDevTcp.Create();
			tcp.Port = Port;
			// The address is written as ASCII into a 16-byte field, while the nested Info is built
			// separately by ToNativeInfo.
			tcp.IpAddressBytes = FixedStringConverter.ToAsciiBytes(IpAddress, 16);
			tcp.Info = ToNativeInfo(this);
			return tcp;
		}

        /// <summary>
        /// Преобразует устройство типа TCP в структуру для командного уровня.
        /// С подменой IP-адреса (используется при сканировании).
        /// </summary>
        public CsDevLibInterop.CsDevTcp ToNativeTcpWithIpOverride(string ipAddress)
        {
            // Follows the same TCP-only rule as ToNativeTcp.
            if (this.ConnectionType != ConnectionType.TCP)
                throw new InvalidOperationException($"Устройство - {ConnectionType}, нельзя привести к CsDevTcp.");

            var tcp = CsDevLibInterop.CsDevTcp.Create();
            tcp.Port = Port;
            // The ipAddress argument replaces IpAddress only in the returned structure, and the
            // aggregate's own IpAddress is left unchanged.
            tcp.IpAddressBytes = FixedStringConverter.ToAsciiBytes(ipAddress, 16);
            tcp.Info = ToNativeInfo(this);
            return tcp;
        }

        /// <summary>
        /// Преобразует устройство типа RTU в структуру для командного уровня.
        /// </summary>
        public CsDevLibInterop.CsDevRtu ToNativeRtu()
		{
			// Only an RTU device passes; every serial setting below is copied as stored, including
			// zeros left by FillWithDeviceParameters.
			if (ConnectionType != ConnectionType.RTU)
				throw new InvalidOperationException($"Устройство - {ConnectionType}, нельзя привести к CsDevRtu.");

			var rtu = CsDevLibInterop.CsDevRtu.Create();
			rtu.SerialPort = SerialPort;
			rtu.Baud = Baud;
			rtu.Parity = Parity;
			rtu.DataBit = DataBit;
			rtu.StopBit = StopBit;
			rtu.SlaveId = SlaveId;
			rtu.Info = ToNativeInfo(this);
			return rtu;
		}

		/// <summary>
		/// Prefers the algorithm name and falls back to Name when that is null or empty.
		/// </summary>
		public string GetFactoryName()
		{
			if (string.IsNullOrEmpty(Algorithm.Name))
				return Name;
			else
				return Algorithm.Name;
		}

		/// <summary>
		/// A null source gives a default DeviceAlgorithm, so callers never receive a null
		/// Algorithm.
		/// </summary>
		private DeviceAlgorithm DeepCopyAlgorithm(DeviceAlgorithm source)
        {
			return source != null
				? new DeviceAlgorithm(source.Name, source.Group, source.Number, source.Version)
				: new DeviceAlgorithm();
		}

		/// <summary>
		/// Nested Algorithm and Catalogues are copied deeply as well, and a null source yields an
		/// empty DeviceParameters.
		/// </summary>
		private DeviceParameters DeepCopyParameters(DeviceParameters source)
		{
			if (source == null)
				return new DeviceParameters();

			return new DeviceParameters
			{
				DeviceName = source.DeviceName,
				FirmwareVersion = source.FirmwareVersion,
				SerialNumber = source.SerialNumber,
				HasPassword = source.HasPassword,
				DeviceId = source.DeviceId,
				Algorithm = DeepCopyAlgorithm(source.Algorithm),
				Catalogues = DeepCopyCatalogues(source.Catalogues)
			};
		}

		/// <summary>
		/// Expects a non-null list, since its Count is read before the loop; the copy keeps the
		/// catalogues in their original order.
		/// </summary>
		private List<ParameterCatalogue> DeepCopyCatalogues(List<ParameterCatalogue> source)
		{
			var result = new List<ParameterCatalogue>(source.Count);
			foreach (var cat in source)
			{
				result.Add(DeepCopyCatalogue(cat));
			}
			return result;
		}

		/// <summary>
		/// Recursive: each child catalogue is copied through this same method, so the whole subtree
		/// is rebuilt, and the list capacities are preset from the source counts.
		/// </summary>
		private ParameterCatalogue DeepCopyCatalogue(ParameterCatalogue source)
		{
			var newCat = new ParameterCatalogue
			{
				Name = source.Name,
				AccessRights = source.AccessRights,
				Children = new List<ParameterCatalogue>(source.Children.Count),
				Parameters = new List<Parameter>(source.Parameters.Count)
			};

			// Глубокая копия дочерних каталогов
			foreach (var child in source.Children)
			{
				newCat.Children.Add(DeepCopyCatalogue(child));
			}

			// Глубокая копия параметров
			foreach (var param in source.Parameters)
			{
				newCat.Parameters.Add(DeepCopyParameter(param));
			}

			return newCat;
		}

		/// <summary>
		/// Chooses the concrete type by pattern matching, and the cases are tested top to bottom,
		/// so a type derived from an earlier listed type would be copied as that earlier type.
		/// Value, default, device and range fields are copied per type, and the shared properties
		/// are copied after the switch.
		/// </summary>
		public static Parameter DeepCopyParameter(Parameter source)
		{
			Parameter newParam;
			switch (source)
			{
				case UnsignedParameter ul:
					var unsignedLong = new UnsignedParameter
					{
						PreparedValue = ul.PreparedValue,
						DefaultValue = ul.DefaultValue,
						DeviceValue = ul.DeviceValue,
						MinValue = ul.MinValue,
						MaxValue = ul.MaxValue
					};
					newParam = unsignedLong;
					break;

				case SignedParameter sl:
					var signedLong = new SignedParameter
					{
						PreparedValue = sl.PreparedValue,
						DefaultValue = sl.DefaultValue,
						DeviceValue = sl.DeviceValue,
						MinValue = sl.MinValue,
						MaxValue = sl.MaxValue
					};
					newParam = signedLong;
					break;

				case FloatParameter fl:
					var floatParam = new FloatParameter
					{
						PreparedValue = fl.PreparedValue,
						DefaultValue = fl.DefaultValue,
						DeviceValue = fl.DeviceValue,
						MinValue = fl.MinValue,
						MaxValue = fl.MaxValue
					};
					newParam = floatParam;
					break;

				case FloatFixPointParameter ffp:
					var floatFixPointParam = new FloatFixPointParameter
					{
						PreparedValue = ffp.PreparedValue,
						DefaultValue = ffp.DefaultValue,
						DeviceValue = ffp.DeviceValue,
						MinValue = ffp.MinValue,
						MaxValue = ffp.MaxValue
					};
					newParam = floatFixPointParam;
					break;

				case DateTimeParameter dt:
					var dtParam = new DateTimeParameter
					{
						PreparedValue = dt.PreparedValue,
						DefaultValue = dt.DefaultValue,
						DeviceValue = dt.DeviceValue,
						MinValue = dt.MinValue,
						MaxValue = dt.MaxValue
					};
					newParam = dtParam;
					break;

				case DateParameter d:
					var dParam = new DateParameter
					{
						PreparedValue = d.PreparedValue,
						DefaultValue = d.DefaultValue,
						DeviceValue = d.DeviceValue,
						MinValue = d.MinValue,
						MaxValue = d.MaxValue
					};
					newParam = dParam;
					break;

				case TimeParameter t:
					var tParam = new TimeParameter
					{
						PreparedValue = t.PreparedValue,
						DefaultValue = t.DefaultValue,
						DeviceValue = t.DeviceValue,
						MinValue = t.MinValue,
						MaxValue = t.MaxValue
					};
					newParam = tParam;
					break;

				case IpAddressParameter ip:
					var ipParam = new IpAddressParameter
					{
						PreparedValue = ip.PreparedValue,
						DefaultValue = ip.DefaultValue,
						DeviceValue = ip.DeviceValue,
						MinValue = ip.MinValue,
						MaxValue = ip.MaxValue
					};
					newParam = ipParam;
					break;

				// String and stream parameters have no range; they carry EncodingCode instead of
				// MinValue and MaxValue.
				case StringParameter str:
					var strParam = new StringParameter
					{
						PreparedValue = str.PreparedValue,
						DefaultValue = str.DefaultValue,
						DeviceValue = str.DeviceValue,
						EncodingCode = str.EncodingCode
					};
					newParam = strParam;
					break;

				case StreamParameter s:
					var sParam = new StreamParameter
					{
						PreparedValue = s.PreparedValue,
						DefaultValue = s.DefaultValue,
						DeviceValue = s.DeviceValue,
						EncodingCode = s.EncodingCode
					};
					newParam = sParam;
					break;

				case BoolParameter b:
					var bParam = new BoolParameter
					{
						PreparedValue = b.PreparedValue,
						DefaultValue = b.DefaultValue,
						DeviceValue = b.DeviceValue
					};
					newParam = bParam;
					break;

				// The copy gets a new Options list holding the same option objects as the source.
				// DefaultOption is looked up again by Value among those options, so it points at
				// an element of the list, and the first match wins if values repeat.
				// PreparedOption, SelectedOption and SelectedDeviceOption are copied as
				// references, and ConverterInfo is rebuilt field by field.
				case EnumParameter e:
					var eParam = new EnumParameter
					{
						Options = e.Options.ToList(),
						DefaultOption = e.DefaultOption != null
							? e.Options.FirstOrDefault(o => o.Value == e.DefaultOption.Value)
							: null,
						DefaultValue = e.DefaultValue,
						DeviceValue = e.DeviceValue,
						PreparedValue = e.PreparedValue,
						PreparedOption = e.PreparedOption,
						SelectedOption = e.SelectedOption,
						SelectedDeviceOption = e.SelectedDeviceOption,
						EncodingCode = e.EncodingCode,
						ConverterInfo = e.ConverterInfo is null ? null : new EnumConverterInfo
						{
							EnumSize = e.ConverterInfo.EnumSize,
							MinValue = e.ConverterInfo.MinValue,
							MaxValue = e.ConverterInfo.MaxValue,
							FirstStringIndex = e.ConverterInfo.FirstStringIndex,
							IsNumericalEnum = e.ConverterInfo.IsNumericalEnum
						}
					};
					newParam = eParam;
					break;

				// Any Parameter subclass without its own case ends up here, so adding a new
				// parameter type needs a matching case or snapshots and fills will throw
				// NotSupportedException.
				default:
					throw new NotSupportedException(
						$"Parameter type {source.GetType().Name} is not supported for deep copy");
			}

			// Копируем общие свойства
			newParam.Name = source.Name;
			// The copy's own ModbusInfo receives the address and size values, so the two
			// parameters never share a ModbusInfo object.
			newParam.AccessRights = source.AccessRights;
			newParam.Suffix = source.Suffix;
			newParam.DesiredView = source.DesiredView;
			newParam.ModbusInfo.Address = source.ModbusInfo.Address;
			newParam.ModbusInfo.SizeBytes = source.ModbusInfo.SizeBytes;
			newParam.OrderNumber = source.OrderNumber;

			return newParam;
		}

		public string GetPendingIpAddress()
        {
            // Register 20 is formatted as the address "0x14" for the lookup.
            return ReadModbusRegister(20);
        }

        public string GetDhcpState()
        {
            // Register 32 is formatted as the address "0x20".
            return ReadModbusRegister(32);
        }

        /// <summary>
        /// Returns null when Parameters is null, when no parameter has that address, or when the
        /// device value is missing or blank; otherwise it returns the device value's ToString text,
        /// not PreparedValue.
        /// </summary>
        public string ReadModbusRegister(int register)
        {
            if (Parameters == null)
                return null;

            // X02 gives uppercase hex with at least two digits, for example 10 becomes "0x0A"; the
            // match itself ignores case, so "0x0a" in the tree also matches.
            var param = FindParameterByModbusAddress(Parameters, $"0x{register:X02}");
            if (param == null)
                return null;

            var value = param.DeviceValue?.ToString();
            if (!string.IsNullOrWhiteSpace(value))
                return value;

            return null;
        }

        /// <summary>
        /// Returns false when no pending address is stored, or when the DHCP value parses to a
        /// non-zero integer. An empty or unparsable DHCP value does not block the check. For
        /// example, DHCP "0" with a pending value different from IpAddress gives true, and the same
        /// value with DHCP "1" gives false.
        /// </summary>
        public bool WillIpChangeOnReboot()
        {
            var pendingIp = GetPendingIpAddress();
            if (string.IsNullOrEmpty(pendingIp))
                return false;

            var dhcpState = GetDhcpState();
            if (!string.IsNullOrEmpty(dhcpState) && int.TryParse(dhcpState, out int dhcp) && dhcp != 0)
                return false;

            // The comparison ignores case and is textual only, so the same address written
            // differently, such as with leading zeros, counts as a change.
            return !pendingIp.Equals(IpAddress, StringComparison.OrdinalIgnoreCase);
        }
		/// <summary>
		/// Searches the top-level catalogues in list order and returns the first hit, so a
		/// duplicate address later in the tree is never seen.
		/// </summary>
		private Parameter FindParameterByModbusAddress(DeviceParameters parameters, string modbusAddress)
		{
			foreach (var cat in parameters.Catalogues)
			{
				var param = FindParameterInCatalogue(cat, modbusAddress);
				if (param != null)
					return param;
			}

			return null;
		}

		private Parameter FindParameterInCatalogue(ParameterCatalogue catalogue, string modbusAddress)
		{
			foreach (var param in catalogue.Parameters)
			{
				// A catalogue's own parameters are checked before its children, so the search is
				// depth-first with the parent level first.
				if (string.Equals(param.ModbusInfo.Address, modbusAddress, StringComparison.OrdinalIgnoreCase))
					return param;
			}

			foreach (var child in catalogue.Children)
			{
				var result = FindParameterInCatalogue(child, modbusAddress);
				if (result != null)
					return result;
			}

			return null;
		}

		/// <summary>
		/// Keeps the component identity through the base constructor and deep-copies Algorithm and
		/// Parameters, so later edits to the live aggregate leave the snapshot unchanged.
		/// </summary>
		public override DeviceAggregate GetSnapshot() =>
			new DeviceAggregate(ComponentUId, InstanceName, ComponentPath, ControllerType)
			{
				Name = Name,
				FirmwareVersion = FirmwareVersion,
				FactoryNumber = FactoryNumber,
				Id = Id,
				Algorithm = DeepCopyAlgorithm(Algorithm),
				Parameters = DeepCopyParameters(Parameters),
				HasPassword = HasPassword,
				ConnectionType = ConnectionType,
				IpAddress = IpAddress,
				Port = Port,
				SerialPort = SerialPort,
				Baud = Baud,
				Parity = Parity,
				DataBit = DataBit,
				StopBit = StopBit,
				SlaveId = SlaveId,
				IncompleteData = IncompleteData
			};

		/// <summary>
		/// Any other aggregate type is unequal; beyond the base check, this method compares only
		/// the algorithm and the parameter tree through ParameterComparer.
		/// </summary>
		public override bool CompareWith(IAggregate other)
		{
			if (other is not DeviceAggregate oAgg) return false;

			// The cheaper base comparison runs first, so the tree walk happens only when the base
			// parts already match.
			if (!base.CompareWith(other)) return false;

			return ParameterComparer.CompareAlgorithms(Algorithm, oAgg.Algorithm)
				&& ParameterComparer.CompareParameters(Parameters, oAgg.Parameters);
		}
	}
}
