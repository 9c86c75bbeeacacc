using System;
namespace Calmeno.IO
{
    /// <summary> 
    /// Содержит флаги для описания параметров активных объектов.
    /// </summary>
    [Flags]
    public enum ActiveObjectLinkOptions : ushort
    {
        /// <summary>
        /// Параметры не определены.
        /// </summary>
        None = 0,
        /// <summary>
        /// Скрыть активный объект.
        /// </summary>
        Hidden = 0x0002,
        /// <summary>
        /// Поставить видео на паузу при клике.
        /// </summary>
        PauseOnClick = 0x0004,
        /// <summary>
        /// Остановить видео при клике.
        /// </summary>
        StopOnClick = 0x0008,
        /// <summary>
        /// Поставить видео на паузу при наведении.
        /// </summary>
        PauseOnHover = 0x0010,
        /// <summary>
        /// Открыть ссылку в всплывающем окне при наведении.
        /// </summary>
        PopupOnHover = 0x0020,
        /// <summary>
        /// Открыть ссылку в всплывающем окне при клике.
        /// </summary>
        PopupOnClick = 0x0040,
        /// <summary>
        /// Открыть ссылку в боковой панели при наведении.
        /// </summary>
        SidebarOnHover = 0x0080,
        /// <summary>
        /// Открыть ссылку в боковой панели при клике.
        /// </summary>
        SidebarOnClick = 0x0100,
        /// <summary>
        /// Открывать ссылку в активном окне внутри всплывающего окна.
        /// </summary>
        LinkInPopup = 0x0200,
        /// <summary>
        /// Открывать ссылку в активном окне внутри боковой панели.
        /// </summary>
        LinkInSidebar = 0x0400,
        /// <summary>
        /// Установлено, если активный объект связан с внешним видеопоказом (значением URL).
        /// </summary>
        External = 0x0800,
        /// <summary>
        /// Все флаги.
        /// </summary>
        All = 0xFFFF,
    }
}
