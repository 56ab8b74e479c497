using System;

namespace LibraryManager.Application.Services
{
    /// <summary>
    /// セッションストレージサービス
    /// </summary>
    internal interface ISessionStorageService
    {
        /// <summary>
        /// 指定した model ID と Key 値に対応するオブジェクト値を取得します。
        /// </summary>
        /// <param name="modelId">モデル ID</param>
        /// <param name="valueKey">Key 値</param>
        /// <returns>オブジェクト値</returns>
        object? GetAsObject(Guid modelId, string valueKey);
        /// <summary>
        /// 指定した model ID と Key 値に対応する整数値を取得します。
        /// </summary>
        /// <param name="modelId">モデル ID</param>
        /// <param name="valueKey">Key 値</param>
        /// <returns>整数値</returns>
        int? GetAsInt(Guid modelId, string valueKey);
        /// <summary>
        /// 指定した model ID と Key 値に対応する文字列を取得します。
        /// </summary>
        /// <param name="modelId">モデル ID</param>
        /// <param name="valueKey">Key 値</param>
        /// <returns>文字列</returns>
        string? GetAsString(Guid modelId, string valueKey);
        /// <summary>
        /// 指定した model ID と Key 値に対応するブーリアン値を取得します。
        /// </summary>
        /// <param name="modelId">モデル ID</param>
        /// <param name="valueKey">Key 値</param>
        /// <returns>ブーリアン値</returns>
        bool GetAsBool(Guid modelId, string valueKey);
        /// <summary>
        /// 子パーツのKeyに該当する値を保存する
        /// </summary>
        /// <remarks>
        /// 値のタイプがわからなくて保存するときに使用する
        /// 値から判定するので、nullが発生する
        /// </remarks>
        /// <param name="modelId">モデルid</param>
        /// <param name="valueKey">キー値</param>
        /// <param name="value">格納値</param>
        void Store(Guid modelId, string valueKey, object value);
        /// <summary>
        /// 指定したパーツに依存するデータを破棄する
        /// </summary>
        /// <param name="modelId">パーツid</param>
        void Remove(Guid? modelId);
    }
}
