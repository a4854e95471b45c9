/*
 * Converts Attachment file bytes between the GZip-compressed form these methods write into
 * CustomValue.File and the plain form produced on decompression, for CustomField, CustomMetaData
 * and single CustomValue objects, and turns uploaded base64 text into bytes. Each public method
 * checks for null and for the attachment type, then hands off to a private Compress or Decompress
 * overload, which in turn calls the byte-array overloads that leave null or empty arrays alone.
 * Decompression also recomputes ContentType from the restored bytes. Nothing records whether File
 * is already compressed, so each direction must be applied exactly once per load or save.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Utils;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Extension methods for the various Compress/Decompress values.
    /// </summary>
    internal static class CustomValuesExtension
    {
        /// <summary>
        /// CustomField and CustomValue are treated as attachments when their
        /// ValueType.CustomFieldTypeId equals this constant; CustomMetaData uses its DataType enum
        /// instead.
        /// </summary>
        private const int AttachmentCustomFieldTypeId = 2;

        /// <summary>
        /// Compresses CustomValues BASE64 files into file when ICustomMetaDataItem.
        /// </summary>
        /// <param name="item">The IRepositoryItem.</param>
        public static T CompressNewCustomValuesFileBase64<T>(this T item) where T : IRepositoryItem
        {
            // With no CustomMetaDatas the item is returned unchanged.
            if (item.CustomMetaDatas != null)
            {
                // Promote ALL new Base64 values to File
                foreach (CustomMetaData customMetaData in item.CustomMetaDatas)
                {
                    // Only Attachment-type metadata that has values can hold uploaded files.
                    if (customMetaData.DataType == CustomMetaDataType.Attachment && customMetaData.CustomValues != null)
                    {
                        foreach (CustomValue customValue in customMetaData.CustomValues)
                        {
                            // Values not flagged FileChanged keep their current File bytes;
                            // System.Convert.FromBase64String throws FormatException on text that
                            // is not valid base64.
                            if (customValue.FileChanged && customValue.FileBase64 != null)
                            {
                                // This stores the raw decoded bytes; they are compressed by the
                                // pass below.
                                customValue.File = System.Convert.FromBase64String(customValue.FileBase64);
                            }
                        }
                    }
                }

                // The assignment only changes the lambda parameter; the result is kept because
                // compression rewrites each CustomValue.File in place. This pass compresses the
                // File of every attachment value, not only the ones just decoded, so all of them
                // must still be uncompressed at this point.
                item.CustomMetaDatas.ForEach(cmd => { cmd = cmd.CompressCustomValuesFile(); });
            }

            // Returns the same instance so calls can be chained.
            return item;
        }

        /// <summary>
        /// Compresses uploaded (new or changed) Attachment file base64 in-place across the supplied
        /// CustomMetaData list: sets <c>CustomValue.File</c> to the GZip-compressed bytes of
        /// <c>CustomValue.FileBase64</c>.
        /// </summary>
        /// <param name="customMetaDatas">The CustomMetaDatas.</param>
        public static void CompressUploadedAttachmentFiles(this IEnumerable<CustomMetaData> customMetaDatas)
        {
            // Unlike the generic method above, this one decodes and compresses in one step, only
            // for changed values, and never touches unchanged files.
            if (customMetaDatas == null) return;

            foreach (CustomMetaData customMetaData in customMetaDatas)
            {
                // Null entries are skipped at each level instead of throwing.
                if (customMetaData == null) continue;
                if (customMetaData.DataType != CustomMetaDataType.Attachment) continue;
                if (customMetaData.CustomValues == null) continue;

                foreach (CustomValue customValue in customMetaData.CustomValues)
                {
                    if (customValue == null) continue;
                    if (!customValue.FileChanged) continue;
                    if (customValue.FileBase64 == null) continue;

                    byte[] rawBytes = System.Convert.FromBase64String(customValue.FileBase64);
                    // For example, an empty FileBase64 decodes to a zero-length array, which
                    // Compress returns as it is, so File becomes an empty array.
                    customValue.File = CustomValuesExtension.Compress(rawBytes);
                }
            }
        }

        /// <summary>
        /// Compress the CustomValues file. 
        /// </summary>
        /// <param name="customField">The custom field.</param>
        /// <returns>A result.</returns>
        public static CustomField CompressCustomValuesFile(this CustomField customField)
        {
            // A null field is returned as null; a non-null field must have a ValueType, since it
            // is dereferenced without a check.
            if (customField != null)
            {
                if (customField.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId)
                {
                    // The private overload rewrites the values' File bytes in place and returns
                    // the same field.
                    customField = CustomValuesExtension.Compress(customField);
                }
            }

            return customField;
        }

        /// <summary>
        /// Compress the CustomValues file. 
        /// </summary>
        /// <param name="customMetaData">The custom metadata.</param>
        /// <returns>A result.</returns>
        public static CustomMetaData CompressCustomValuesFile(this CustomMetaData customMetaData)
        {
            // Non-attachment metadata passes through untouched.
            if (customMetaData != null && customMetaData.DataType == CustomMetaDataType.Attachment)
            {
                customMetaData = CustomValuesExtension.Compress(customMetaData);
            }

            return customMetaData;
        }

        /// <summary>
        /// Decompresses the CustomValues file.
        /// </summary>
        /// <param name="customField">The customField.</param>
        /// <returns>A result.</returns>
        public static CustomField DecompressCustomValuesFile(this CustomField customField)
        {
            if (customField != null)
            {
                if (customField.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId)
                {
                    customField = CustomValuesExtension.Decompress(customField);
                }
            }

            return customField;
        }

        /// <summary>
        /// Decompresses the CustomValues file.
        /// </summary>
        /// <param name="customMetaData">The CustomMetaData.</param>
        /// <returns>A result.</returns>
        public static CustomMetaData DecompressCustomValuesFile(this CustomMetaData customMetaData)
        {
            // Mirrors the compress overload; call it once on data whose files were compressed
            // before saving.
            if (customMetaData != null && customMetaData.DataType == CustomMetaDataType.Attachment)
            {
                customMetaData = CustomValuesExtension.Decompress(customMetaData);
            }

            return customMetaData;
        }

        /// <summary>
        /// Compresses the custom values.
        /// </summary>
        /// <param name="customValue">The customValue.</param>
        /// <returns>A result.</returns>
        public static CustomValue CompressFile(this CustomValue customValue)
        {
            // A value is compressed if it is attachment-typed or simply carries bytes, so a value
            // with a null ValueType but a 10-byte File is still compressed, while an attachment
            // value with a null File stays null.
            if (customValue != null && ((customValue.ValueType != null && customValue.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId) || customValue.File != null))
            {
                customValue.File = CustomValuesExtension.Compress(customValue.File);
            }

            return customValue;
        }

        /// <summary>
        /// Decompresses the custom values.
        /// </summary>
        /// <param name="customValue">The customValue.</param>
        /// <returns>A result.</returns>
        public static CustomValue DecompressFile(this CustomValue customValue)
        {
            // Uses the same condition as CompressFile, so what one compresses the other restores.
            if (customValue != null && ((customValue.ValueType != null && customValue.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId) || customValue.File != null))
            {
                customValue.File = CustomValuesExtension.Decompress(customValue.File);
                // ContentType must be computed after decompression because it is derived from the
                // plain bytes together with Value.
                customValue.ContentType = ContentType.Get(customValue.Value, customValue.File, false);
            }

            return customValue;
        }

        #region Private Methods

        /// <summary>
        /// Compress custom values.
        /// </summary>
        /// <param name="customField">The customField.</param>
        /// <returns>A result.</returns>
        private static CustomField Compress(CustomField customField)
        {
            if (customField.CustomValues != null)
            {
                // The type is checked again here, and an empty value collection is skipped.
                if (customField.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId && customField.CustomValues.Count > 0)
                {
                    // ToList provides a List so ForEach can be used to compress every value's
                    // File.
                    customField.CustomValues.ToList().ForEach(cv => { cv.File = CustomValuesExtension.Compress(cv.File); });
                }
            }

            return customField;
        }

        /// <summary>
        /// Compress custom values.
        /// </summary>
        /// <param name="customMetaData">The customMetaData.</param>
        /// <returns>A result.</returns>
        private static CustomMetaData Compress(CustomMetaData customMetaData)
        {
            // All three conditions must hold; otherwise the metadata is returned as it is.
            if (customMetaData.CustomValues != null && customMetaData.DataType == CustomMetaDataType.Attachment && customMetaData.CustomValues.Count > 0)
            {
                customMetaData.CustomValues.ForEach(cv => { cv.File = CustomValuesExtension.Compress(cv.File); });
            }

            return customMetaData;
        }

        /// <summary>
        /// Decompress custom values.
        /// </summary>
        /// <param name="customField">The customField.</param>
        /// <returns>A result.</returns>
        private static CustomField Decompress(CustomField customField)
        {
            if (customField.CustomValues != null)
            {
                if (customField.ValueType.CustomFieldTypeId == AttachmentCustomFieldTypeId && customField.CustomValues.Count > 0)
                {
                    // Each value is decompressed first and then given a ContentType based on the
                    // restored bytes.
                    customField.CustomValues.ToList().ForEach(cv =>
                    {
                        cv.File = CustomValuesExtension.Decompress(cv.File);
                        cv.ContentType = ContentType.Get(cv.Value, cv.File, false);
                    });
                }
            }

            return customField;
        }

        /// <summary>
        /// Decompress custom values.
        /// </summary>
        /// <param name="customMetaData">The customMetaData.</param>
        /// <returns>A result.</returns>
        private static CustomMetaData Decompress(CustomMetaData customMetaData)
        {
            if (customMetaData.CustomValues != null && customMetaData.DataType == CustomMetaDataType.Attachment && customMetaData.CustomValues.Count > 0)
            {
                // Same per-value order as the CustomField overload: decompress, then detect the
                // content type.
                customMetaData.CustomValues.ForEach(cv =>
                {
                    cv.File = CustomValuesExtension.Decompress(cv.File);
                    cv.ContentType = ContentType.Get(cv.Value, cv.File, false);
                });
            }

            return customMetaData;
        }

        /// <summary>
        /// Compress file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>A result.</returns>
        private static byte[] Compress(byte[] file)
        {
            // Null and zero-length arrays are returned as they are, so values without a file pass
            // through both directions unchanged.
            if (file != null && file.Length > 0)
            {
                return GZipCompressor.Compress(file);
            }

            return file;
        }

        /// <summary>
        /// Decompress file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>A result.</returns>
        private static byte[] Decompress(byte[] file)
        {
            // Non-empty input is passed to GZipCompressor.Decompress, so it must hold bytes
            // produced by the compress path.
            if (file != null && file.Length > 0)
            {
                return GZipCompressor.Decompress(file);
            }

            return file;
        }

        #endregion

    }
}
