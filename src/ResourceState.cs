/// <summary>
/// Numbered by order, from WaitCreation 0 to Disposed 6, so an unset field reads WaitCreation.
/// ErrorLoad and Disposed come after Ready, and any code that compares states with &lt; or &gt;
/// depends on this order.
/// </summary>
internal enum ResourceState
{
    /// <summary>
    /// ResourceItem проинициализирован минимальным количеством данных для загрузки и создания файла конфига.
    /// </summary>
    WaitCreation,
    /// <summary>
    /// Файл конфига создан. Ресурс готов к загрузке.
    /// </summary>
    WaitLoading,
    /// <summary>
    /// В процессе загрузки (для локальных ресурсов означает что файл конфига JSON уже загружен
    /// во внутреннее хранилище ConfigStorage и только верифицирует полученный контент)
    /// </summary>
    Loading,
    /// <summary>
    /// Ресурс загружен. Только для не-GUI ресурсов.
    /// </summary>
    Loaded,
    /// <summary>
    /// 1) Ресурс полностью загружен и проинициализирован, но по разным причинам находится в неиспользуемом состоянии. 
    /// 2) Ресурс полностью загружен и проинициализирован и готов к использованию. 
    /// </summary>
    Ready,
    /// <summary>
    /// Ошибка на любом из этапов загрузки ресурсов. Необходимо обратить внимание, что если SomeResourceItem.ErrorMessage = null и подписчик получил ошибку:
    /// 1) ResourceItem.ErrorMessage — для информации (не отображать пользователю). 
    /// 2) ResourceItem.ErrorDescription — отображать подробное пользователю. 
    /// </summary>
    ErrorLoad,
    /// <summary>
    /// ResourceItem инвалидный. Не проинициализирован. Ресурс не готов к загрузке.
    /// </summary>
    Disposed
}
