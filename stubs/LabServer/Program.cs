// Stand-in for the game's lab server, not the server: the six POST routes that HTTPService calls,
// each answer computed from the request and lab.json. HTTPS on 127.0.0.1 only, on a free port,
// with a self-signed certificate made at start; it prints LAB_SERVER_URL and LAB_SERVER_SHA256.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class LabServer
{
    /// <summary>Every field that HTTPService's PostData classes send; a route reads its own.</summary>
    public record Request(int lab_var_id, int chapter_id, int material_database_id, int lab_machine_id,
        int lab_row_id, int lab_bottle_id, int material_id, int lab_score);

    public class Machine
    {
        public int[] stock;
        public int[][] rows;
    }

    public class Lab
    {
        public int lab_machine_num, lab_row_num, lab_bottle_num;
        public string[] materials;
        public Machine[] machines;
    }

    public static void Main()
    {
        var app = Start(out string url, out string sha256);
        Console.WriteLine("LAB_SERVER_URL=" + url);
        Console.WriteLine("LAB_SERVER_SHA256=" + sha256);
        app.WaitForShutdown();
    }

    public static WebApplication Start(out string url, out string sha256)
    {
        var lab = JsonSerializer.Deserialize<Lab>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "lab.json")),
            new JsonSerializerOptions { IncludeFields = true });
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var selfSigned = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        var certificate = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pkcs12), null);
        sha256 = Convert.ToHexString(SHA256.HashData(certificate.RawData));

        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(certificate)));
        var app = builder.Build();

        // chapter -> (machine, row, bottle) -> bottle score of the material placed there
        var placements = new Dictionary<int, Dictionary<(int, int, int), int>>();

        (int score, string level) grade(Request r, int material)
        {
            var rows = lab.machines[r.lab_machine_id].rows;
            if (rows[r.lab_row_id][r.lab_bottle_id] == material)
                return (10, "high");
            if (rows[r.lab_row_id].Contains(material))
                return (5, "medium");
            return rows.Any(row => row.Contains(material)) ? (2, "low") : (0, "nope");
        }

        string said(Request r, int material, string level) => material < 0
            ? $"bottle {r.lab_bottle_id} of row {r.lab_row_id} emptied"
            : $"{lab.materials[material]} in bottle {r.lab_bottle_id} of row {r.lab_row_id}: {level}";

        app.MapPost("/load_lab_var2", (Request r) => new { lab.lab_machine_num, lab.lab_row_num, lab.lab_bottle_num });

        app.MapPost("/show_material2", (Request r) => Enumerable.Range(0, lab.materials.Length).ToDictionary(
            id => id.ToString(),
            id => new { labMachineId = r.lab_machine_id, materialId = id, materialName = lab.materials[id], materialNum = lab.machines[r.lab_machine_id].stock[id] }));

        app.MapPost("/score_show2", (Request r) =>
        {
            var g = grade(r, r.material_id);
            return new { lab_bottle_score = g.score, lab_op_msg = said(r, r.material_id, g.level), lab_op_level = g.level };
        });

        app.MapPost("/evaluate_show2", (Request r) =>
        {
            var g = grade(r, r.material_id);
            lock (placements)
            {
                if (!placements.TryGetValue(r.chapter_id, out var chapter))
                    placements[r.chapter_id] = chapter = new Dictionary<(int, int, int), int>();
                var bottle = (r.lab_machine_id, r.lab_row_id, r.lab_bottle_id);
                if (r.material_id < 0)
                    chapter.Remove(bottle);
                else
                    chapter[bottle] = g.score;
                return new { lab_machine_score = chapter.Values.Sum(), lab_op_msg = said(r, r.material_id, g.level), lab_op_level = g.level };
            }
        });

        app.MapPost("/material_commend2", (Request r) => new { high_material_id = lab.machines[r.lab_machine_id].rows[r.lab_row_id][r.lab_bottle_id] });

        app.MapPost("/final_level2", (Request r) =>
        {
            int best = lab.lab_machine_num * lab.lab_row_num * lab.lab_bottle_num * 10;
            string level = r.lab_score * 10 >= best * 9 ? "high" : r.lab_score * 10 >= best * 6 ? "medium" : "low";
            return new { lab_op_msg = $"{r.lab_score} of {best} points: {level}", lab_op_level = level };
        });

        app.Start();
        url = app.Urls.First() + "/";
        return app;
    }
}
