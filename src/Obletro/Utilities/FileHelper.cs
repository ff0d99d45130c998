/*
 * Saves and loads lessons and lesson edit data as JSON text files, and checks that an image file
 * exists, decodes and fits within 2048x2048 pixels. Every save and load uses the same serializer
 * settings with the two hotspot converters, so a file written here reads back through the same
 * conversions.
 */
using System;
using System.IO;
using Obletro.Creator;
using Obletro.Lessons.Slides;
using Obletro.Utilities.JsonConverters;
using Newtonsoft.Json;
using UnityEngine;

namespace Obletro.Utilities
{
    public static class FileHelper
    {
        public static void SaveLesson(Lessons.Lesson lesson, string fileTarget)
        {
            string json = JsonConvert.SerializeObject(lesson, GetSettings());
            File.WriteAllText(fileTarget, json);
        }

        public static Lessons.Lesson LoadLesson(string fileTarget)
        {
            return JsonConvert.DeserializeObject<Lessons.Lesson>(File.ReadAllText(fileTarget), GetSettings());
        }

        public static void SaveLessonEditData(LessonEditData lessonEditData, string fileTarget)
        {
            string json = JsonConvert.SerializeObject(lessonEditData, GetSettings());
            File.WriteAllText(fileTarget, json);
        }

        public static LessonEditData LoadLessonData(string fileTarget)
        {
            return JsonConvert.DeserializeObject<LessonEditData>(File.ReadAllText(fileTarget), GetSettings());
        }

        public static bool IsValidImage(string fileName, out string errorMessage)
        {
            if (!File.Exists(fileName))
            {
                errorMessage = "Bestand bestaat niet";
                return false;
            }

            Texture2D texture = null;
            
            try
            {
                byte[] FileData = File.ReadAllBytes(fileName);
                // The 1x1 size is only a placeholder: LoadImage resizes the texture to the decoded
                // image, after which width and height hold the real pixel size.
                texture = new Texture2D(1, 1);

                if (!texture.LoadImage(FileData))
                {
                    errorMessage = "Helaas kon deze afbeelding niet worden gelezen. Kies een andere afbeelding.";
                    return false;
                }

                // Exactly 2048 is allowed, while a 4096x1024 picture fails on its width alone.
                if (texture.width > 2048 || texture.height > 2048)
                {
                    errorMessage = $"Helaas is deze afbeelding groter dan het toegestane maximaal van 2048X2048 pixels";
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                errorMessage = "Helaas kon deze afbeelding niet worden gelezen. Kies een andere afbeelding.";
                return false;
            }
            finally
            {
                // This runs on every return path, both success and failure, so the temporary
                // texture made for the check is destroyed.
                UnityEngine.Object.Destroy(texture);
            }
            
            errorMessage = String.Empty;
            return true;
        }
        
        /// <summary>
        /// A new settings object is built per call, with the converters for hotspot visuals and
        /// hotspot actions added.
        /// </summary>
        private static JsonSerializerSettings GetSettings()
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new HotspotVisualConverter());
            settings.Converters.Add(new HotspotActionConverter());
            return settings;
        }
    }
}
