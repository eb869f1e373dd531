using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Статистика потребления памяти
/// </summary>
class Profiler : IGameManager
{
    /// <summary>
    /// Start times per timer name, taken from local wall-clock time.
    /// </summary>
    private Dictionary<string, DateTime> timers = new Dictionary<string, DateTime>();

    public Profiler(ILogger logger)
        : base(logger)
	{
	}

    /// <summary>
    /// Просуммировать всю память, используемою текстурами
    /// </summary>
    public void SampleTextures()
    {
        // Accumulates an estimate in bytes as width * height * bytes per pixel, with mipmaps not
        // counted. A 1024x1024 DXT1 texture adds 524288 bytes, or 0.5 MB.
        float accum = 0;
        // FindObjectsOfTypeAll also returns loaded assets that are not in the scene.
        Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
        foreach (Texture2D tex in textures)
        {
            if (tex == null)
                continue;

            // Logger may be null, so every log call is guarded.
            if (Logger != null)
                Logger.Send("Texture name = " + tex.name + ", width = " + tex.width + ", height = " + tex.height + ", format = " + tex.format);

            float multiplyer = 0;
            switch (tex.format)
            {
                case TextureFormat.DXT1:
                    // DXT1 uses 4 bits per pixel.
                    multiplyer = 0.5f;
                    break;

                case TextureFormat.Alpha8:
                case TextureFormat.DXT5:
                    multiplyer = 1.0f;
                    break;

                case TextureFormat.ARGB4444:
                case TextureFormat.RGB24:
                case TextureFormat.RGBA4444:
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                    multiplyer = 2.0f;
                    break;

                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                    multiplyer = 4.0f;
                    break;

                case TextureFormat.PVRTC_RGB2:
                case TextureFormat.PVRTC_RGBA2:
                    multiplyer = 0.25f;
                    break;
            }

            // Formats not listed are left out of the total rather than estimated.
            if (multiplyer == 0)
                continue;

            accum += tex.width * tex.height * multiplyer;
        }

        if (Logger != null)
            Logger.Send("Texture memory usage = " + accum / (1024f * 1024f) + " MB");
    }

    /// <summary>
    /// Вывести в лог все материалы
    /// </summary>
    public void SampleMaterials()
    {
        Material[] mats = Resources.FindObjectsOfTypeAll<Material>();
        foreach (Material mat in mats)
        {
            if (mat == null)
                continue;

            if (Logger != null)
                Logger.Send("Material name = " + mat.name);
        }

        if (Logger != null)
            Logger.Send("Total count = " + mats.Length);
    }

    /// <summary>
    /// Добавляем поставщик текущего времени
    /// </summary>
    /// <param name="name"></param>
    public void AddTimer(string name)
    {
        if (Logger != null)
            Logger.Send("Timer " + name + " started");

        // Starting a name that already exists restarts it by overwriting its start time.
        if (!timers.ContainsKey(name))
            timers.Add(name, System.DateTime.Now);
        else
            timers[name] = System.DateTime.Now;
    }

    /// <summary>
    /// Время между DateTime.Now и стартом таймера
    /// </summary>
    /// <param name="name">тег таймера</param>
    /// <returns>Время между запуском таймера и настоящим моментом</returns>
    public TimeSpan GetTime(string name)
    {
        // An unknown name gives zero instead of throwing.
        if (!timers.ContainsKey(name))
            return TimeSpan.Zero;

        // DateTime.Now follows the system clock, so a clock change during timing skews the result.
        TimeSpan ret = System.DateTime.Now - timers[name];
        return ret;
    }

    /// <summary>
    /// Напечатать в лог текущий результат по данному имёни таймера
    /// </summary>
    /// <remarks>Не производит удаления данного таймера</remarks>
    public void PrintTime(string name)
    {
        TimeSpan timeDiff = GetTime(name);
        if (Logger != null)
            Logger.Send("Timer " + name + " stopped. Time = " + timeDiff.TotalMilliseconds + " ms");
    }

    /// <summary>
    /// Удаление данного таймера
    /// </summary>
    /// <param name="name">Имя для удаления</param>
    public void DelTimer(string name)
    {
        timers.Remove(name);
    }

    /// <summary>
    /// Измерение потребления памяти по нажатию t
    /// </summary>
    public override void Update()
    {
        // GetKeyDown is true only on the frame the key is pressed, so one press takes one sample.
        if (Input.GetKeyDown(KeyCode.T))
        {
            SampleTextures();
        }
    }

    /// <summary>
    /// Описание параметров железа и ОС
    /// </summary>
    public void DisplaySystemInfo()
    {
        if (Logger != null)
        {
            Logger.Send("Support shadows = " + SystemInfo.supportsShadows);

            //device info
            Logger.Send("Device model = " + SystemInfo.deviceModel);

            //memory info
            Logger.Send("Memory size = " + SystemInfo.systemMemorySize);

            //os info
            Logger.Send("OS = " + SystemInfo.operatingSystem);
        }
    }
}
