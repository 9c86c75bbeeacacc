namespace Calmeno.AutoTracking.ComputerVision
{
    using System.Text;
    using System.Windows;

    /// <summary>
    /// Базовый класс для автоматического обнаружения объекта.
    /// </summary>
    internal abstract class TrackerBase
    {
        /// <summary>
        /// Создание целевой модели.
        /// </summary>
        /// <param name="image">Изображение, на основании которого следует создавать модель.</param>
        /// <param name="binCountCh1">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="binCountCh2">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="binCountCh3">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="selectedRegion">Целевая область изображения.</param>
        /// <param name="roiPadding">Поля поиска вне зоны целевой области.</param>
        public abstract void CreateTargetModel(Image<UnionColor> image, ref byte binCountCh1, ref byte binCountCh2, ref byte binCountCh3, 
                             ref Rect selectedRegion, ref double roiPadding);

        /// <summary>
        /// Отслеживание изменения положения объекта в текущем изображении.
        /// </summary>
        /// <param name="image">Текущее изображение.</param>
        /// <param name="selectedRegion">Область, в которой первоначально был локализован объект.</param>
        /// <param name="roiPadding">Поля поиска вне зоны целевой области.</param>
        /// <returns>Новое положение объекта в текущем изображении.</returns>
        public abstract Rect Track(Image<UnionColor> image, ref Rect selectedRegion, ref double roiPadding);

        /// <summary>
        /// Получить строку с отладочными сведениями.
        /// </summary>
        public StringBuilder Info { get; private set; }

        /// <summary>
        /// Конструктор базового класса отслеживания.
        /// </summary>
        protected TrackerBase()
        {
            // Created once per tracker. Trackers clear it themselves.
            this.Info = new StringBuilder();
        }

        /// <summary>
        /// Расчёт зоны поиска объекта.
        /// </summary>
        /// <param name="imageWidth">Ширина изображения.</param>
        /// <param name="imageHeight">Высота изображения.</param>
        /// <param name="selectedRegion">Выделенная область (центр композиции первоначально находится в центре выделенной области).</param>
        /// <param name="roiPadding">Поля поиска вне зоны выделенной области.</param>
        /// <returns>Область поиска объекта.</returns>
        public Rect CalculateRoi(int imageWidth, int imageHeight, ref Rect selectedRegion, ref int roiPadding)
        {
            // Integer padding overload. CAMShift has its own overload taking a double, and calls
            // passing a double go there.
            Rect roi = new Rect(selectedRegion.X - roiPadding, selectedRegion.Y - roiPadding, 
                                            selectedRegion.Width + 2 * roiPadding, selectedRegion.Height + 2 * roiPadding);

            return Utilities.CropRectByImage(imageWidth, imageHeight, ref roi);
        }

        /// <summary>
        /// Сбрасывает все вычисленные значения.
        /// </summary>
        public virtual void Reset()
        {
            
        }
    }
}
