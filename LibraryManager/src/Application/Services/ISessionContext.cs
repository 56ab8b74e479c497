namespace LibraryManager.Application.Services
{
    /// <summary>
    /// 現在のセッション情報を保持・管理するインターフェース
    /// </summary>
    internal interface ISessionContext
    {
        /// <summary>
        /// プロジェクトパスを取得する
        /// </summary>
        string ProjectPath { get; }
        /// <summary>
        /// プロジェクトパスをセットする
        /// </summary>
        /// <param name="projectPath">プロジェクトパス</param>
        void SetProject(string projectPath);
        /// <summary>
        /// 状態をリセットする
        /// </summary>
        void Reset();
    }
}
