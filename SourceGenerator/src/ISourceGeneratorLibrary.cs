/*
 * Public entry points of the generator. One method chooses the current device target from a
 * template file name, and the others turn project node trees plus environment defines into
 * generated sources. Generation comes in two forms: one returns the files as a SourceFile sequence
 * and the other writes them into a directory.
 */
using SourceGenerator.Infrastructure;
using SourceGenerator.PublicComponents;

namespace SourceGenerator;
public interface ISourceGeneratorLibrary
{
	/// <summary>
	/// Указывает текущее устройство из имени-файла-шаблона
	/// </summary>
	/// <param name="fileName">имя-файла-шаблона</param>
	public Task SetCurrentDeviceTarget(string fileName);

	/// <summary>
	/// Делает из входящих дерева проекта, и окружения переменных - словарь всех переменных, для входящих узлов, на выходе - набор готовых к записи языков проекта.
	/// </summary>
	/// <param name="projectNodes">входящее дерево проекта, который уже имеет учет всех экземпляров и вложений проектов</param>
	/// <param name="environmentDefines">Входящие переменные окружения, которые имеют доступ счет PATH директивы - по сути продолжают цепочку defines.json файлов</param>
	/// <param name="token">токен отмены задачи</param>
	/// <returns>Возвращает сгенерированные исходники</returns>
	public IEnumerable<SourceFile> MakeSources(IEnumerable<ProjectNodeContainer> projectNodes, IEnumerable<EnvironmentDefine> environmentDefines, CancellationToken token = default);

	/// <summary>
	/// Делает из входящих дерева проекта, и окружения переменных - словарь всех переменных, для входящих узлов, вывод сразу в файлы
	/// </summary>
	/// <param name="projectNodes">входящее дерево проекта, который уже имеет учет всех экземпляров и вложений проектов</param>
	/// <param name="environmentDefines">Входящие переменные окружения, которые имеют доступ счет PATH директивы - по сути продолжают цепочку defines.json файлов</param>
	/// <param name="DestinationDirectory">
	/// Параметр папки, куда следует сбросить файлы
	/// </param>
	/// <param name="OverwriteFiles">
	/// Нужно ли перезаписывать файлы?
	/// </param>
	/// <param name="token">токен отмены задачи</param>
	public void MakeAndSaveSources(IEnumerable<ProjectNodeContainer> projectNodes, IEnumerable<EnvironmentDefine> environmentDefines, string DestinationDirectory, bool OverwriteFiles, CancellationToken token = default);
}
