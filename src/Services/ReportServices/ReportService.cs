/*
 * Passes report requests unchanged to the injected report repository and returns whatever it
 * produces, adding no checks, filtering or formatting of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AutoMapper;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Repositories.ReportRepos;
using CsvHelper;
using iTextSharp.text.pdf;
using ClosedXML.Excel;
using iTextSharp.text;
using e_signature_dotnet.Configurations.Enums;
namespace e_signature_dotnet.src.Services.ReportServices
{
    public class ReportService : IReportService
    {
        private readonly IReportRepo _reportRepo;
        public ReportService(IReportRepo reportRepo)
        {
            _reportRepo = reportRepo;
        }

        public async Task<byte[]> DownloadCsv(string from, string to, List<DocumentStatus> type)
        {
            // The date range and list of document statuses go through as given, and the returned
            // bytes are the CSV content.
            var bytes =await _reportRepo.DownloadCsv(from, to, type);
            return bytes;
        }

        public async Task<object> GetReports(string type, string from, string to)
        {
            // Unlike the CSV call, type comes first here; despite its name, this variable holds
            // whatever object the repository returns.
            var bytes =await _reportRepo.GetReports(type,from, to);
            return bytes;
        }
    }
}
