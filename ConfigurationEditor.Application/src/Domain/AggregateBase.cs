/*
 * Provides a common base for configuration components: a name and folder that give the default
 * file path, a link derived from them, and a property-by-property comparison for change detection.
 * Setting the name or the path recomputes the link at once, so the link always matches the current
 * pair. Comparison reads properties through TypeDescriptor and skips those marked DoNotCompare.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ConfigurationEditor.Application.Domain;

public abstract class AggregateBase : IAggregate
{
    public abstract IAggregate GetSnapshot();

    [DoNotCompare]
    public Guid ComponentUId { get; protected set; }
    [DoNotCompare]
    public Guid Link { get; set; }

    /// <summary>
    /// Hashes only the last folder name together with the file name. Components with the same
    /// folder and instance name therefore get the same link whatever their parent folders. For
    /// example, path root/devices with name pump hashes devices and pump.json combined.
    /// </summary>
    public Guid GenerateLink()
    {
        var lastSegment = ComponentPath.Split(Path.DirectorySeparatorChar).LastOrDefault();
        var fileName = Path.GetFileName(GetDefaultFilePath());
        // An empty path, or one ending in a separator, has an empty last segment and yields
        // Guid.Empty.
        if (string.IsNullOrEmpty(lastSegment) || string.IsNullOrEmpty(fileName))
        {
            return Guid.Empty;
        }
        var combined = Path.Combine(lastSegment, fileName);
        using var sha1 = SHA1.Create();
        var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(combined));

        // Преобразуем первые 16 байт SHA1 в GUID
        var guidBytes = new byte[16];
        // SHA1 gives 20 bytes, and the last 4 are dropped.
        Array.Copy(hash, guidBytes, 16);

        // 4. Делаем версию 5 и вариант RFC-4122
        guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
        guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);

        return new Guid(guidBytes);
    }

    [DoNotCompare]
    public Type ControllerType { get; init; } = typeof(object);

    // Основные свойства
    [DoNotCompare]
    public string InstanceName { get; protected set; } = string.Empty;

    [DoNotCompare]
    public string ComponentPath { get; protected set; } = string.Empty;

    protected AggregateBase() { }

    /// <summary>
    /// The name is set before the path, and each setter recomputes the link. The first pass still
    /// sees an empty path, so only the second pass gives the final link. A blank name throws.
    /// </summary>
    protected AggregateBase(Guid componentUId, string instanceName, string componentPath, Type controllerType)
    {
        ControllerType = controllerType;
        SetInstanceName(instanceName);
        SetComponentPath(componentPath);
        SetComponentUID(componentUId);
    }

    public virtual ImmutableArray<string> GetFilePath()
    {
        return ImmutableArray.Create(GetDefaultFilePath());
    }

    public virtual string GetDefaultFilePath()
    {
        var fileName = InstanceName + ".json";
        return Path.Combine(ComponentPath, fileName);
    }

    /// <summary>
    /// Throws before assigning, so a blank name leaves the old name and link unchanged.
    /// </summary>
    public void SetInstanceName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Имя не может быть пустым");

        InstanceName = name;
        UpdateLink();
    }

    public void UpdateLink()
    {
        Link = GenerateLink();
    }

    public void SetComponentUID(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public void SetComponentPath(string path)
    {
        ComponentPath = path;
        UpdateLink();
    }

    /// <summary>
    /// Walks only this object's properties, so one found on other but not here is ignored, and
    /// DoNotCompare is read from other's descriptor. Values compare by their ToString text in the
    /// current culture. A null counts as equal to a value whose text is empty, so null and an empty
    /// string match.
    /// </summary>
    public virtual bool CompareWith(IAggregate other)
    {
        var properties1 = TypeDescriptor.GetProperties(this);
        var properties2 = TypeDescriptor.GetProperties(other);

        foreach (PropertyDescriptor prop1 in properties1)
        {
            var prop2 = properties2[prop1.Name];
            if (prop2 == null) continue;

            // Пропускаем свойства с атрибутом DoNotCompare
            if (prop2.Attributes[typeof(DoNotCompareAttribute)] != null) continue;

            var value1 = prop1.GetValue(this);
            var value2 = prop2.GetValue(other);

            if (value1 is null || value2 is null)
            {
                if (value2 is null && value1 is null)
                {
                    continue;
                }else if (value1 is null && value2 is not null)
                {
                    if (string.IsNullOrEmpty(value2.ToString()))
                    {
                        continue;
                    }
                    return false;
                }

                if (value1 is not null)
                {
                    if (string.IsNullOrEmpty(value1.ToString()))
                    {
                        continue;
                    }
                    return false;
                }
            }

            var v1 = value1!.ToString();
            var v2 = value2!.ToString();
            if (string.Compare(v1, v2, StringComparison.CurrentCulture) == 0)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    public virtual void Dispose()
    {
    }
}


/// <summary>
/// Marks a property that CompareWith skips.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class DoNotCompareAttribute : Attribute
{
}
