using System.Text;

namespace ConfigurationEditor.Application.Contracts
{
    /// <summary>
    /// Интерфейс хранилища на диске
    /// </summary>
    internal interface IFileStorage
    {
        /// <summary>
        /// Сохранить данные на диск
        /// </summary>
        /// <param name="json">Сериализованные данные</param>
        /// <param name="path">Путь</param>
        /// <param name="encoding">Кодировка</param>
        void Save(string json, string path, Encoding? encoding = null);

        /// <summary>
        /// Загрузить данные с диска
        /// </summary>
        /// <param name="path">Путь</param>
        /// <param name="encoding">Кодировка</param>
        /// <returns>Сериализованные данные</returns>
        string Load(string path, Encoding? encoding = null);

        /// <summary>
        /// Удалить файл на диске
        /// </summary>
        /// <param name="path">Путь</param>
        void Delete(string path);

        /// <summary>
        /// Проверить существование файла
        /// </summary>
        /// <param name="path">Путь</param>
        /// <returns></returns>
        bool Exists(string path);
    }
}
