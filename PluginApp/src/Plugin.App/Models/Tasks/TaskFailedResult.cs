namespace Plugin.App.Models.Tasks
{
    using Newtonsoft.Json;

    /// <summary>
    /// Результат выполнения метода, когда задача выполняется долго и долгое время приложение не получало данные о ее выполнении
    /// </summary>
    public class TaskFailedResult
    {
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }
}
