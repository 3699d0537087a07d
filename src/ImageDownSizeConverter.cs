/*
 * Binding converter that turns an image file path into a downsized ImageSource through the
 * IImageService obtained from DependencyService; ConvertBack behaves exactly like Convert.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class ImageDownSizeConverter  : IValueConverter
    {
        /// <summary>
        /// A parameter that parses as a double is passed as the size limit. Otherwise the fixed
        /// default in ConvertSizeInformation is used. Null or empty paths come back unchanged, and
        /// a non-string value makes the cast throw InvalidCastException.
        /// </summary>
        public Object Convert(Object value, Type targetType,
           Object parameter, CultureInfo culture)
        {
            if(!string.IsNullOrEmpty((string)value) && parameter != null)
            {
                double sizeKb;
                if(double.TryParse(parameter.ToString(), out sizeKb))
                {
                    return ConvertSizeInformationQuarityCustom((string)value, sizeKb);
                }
            }
            if (!string.IsNullOrEmpty((string)value))
            {
                return ConvertSizeInformation((string)value);
            }
            return value;

        }

        public Object ConvertBack(Object value, Type targetType,
           Object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty((string)value) && parameter != null)
            {
                double sizeKb;
                if (double.TryParse(parameter.ToString(), out sizeKb))
                {
                    return ConvertSizeInformationQuarityCustom((string)value, sizeKb);
                }
            }
            if (!string.IsNullOrEmpty((string)value))
            {
                return ConvertSizeInformation((string)value);
            }
            return value;
        }
        public ImageSource ConvertSizeInformation(string file)
        {
            // 1048576 is the size limit used whenever the binding supplies no numeric parameter.
            return DependencyService.Get<IImageService>().DownSizeImage(file, 1048576d);
        }
        public ImageSource ConvertSizeInformationQuarityCustom(string file, double size)
        {
            return DependencyService.Get<IImageService>().DownSizeImage(file, size);
        }
    }
}
