/*
 * Pages any IQueryable that it wraps once. It runs a count query and then a skip/take query
 * against the same source. The slice and its page flags go into a PaginationResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Dtos;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
using AutoMapper;

namespace e_signature_dotnet.Utils.Pagination;


public class PaginationQuery<T>
{
    private readonly IQueryable<T> _baseQuery;

    public PaginationQuery(IQueryable<T> baseQuery)
    {
        _baseQuery = baseQuery;
    }

    public async Task<PaginationResponse<T>> PaginateAsync(int pageNo, int pageSize)
    {
        // Pages are zero-based, so page 2 of size 10 skips 20 rows; with 25 rows, hasNext is false
        // because 25 is not above 30, and totalPages is 3.
        int skipCount = pageNo * pageSize;

        int totalCount = await _baseQuery.CountAsync();

        List<T> items = await _baseQuery
            .Skip(skipCount)
            .Take(pageSize)
            .ToListAsync();

        bool hasNext = totalCount > skipCount + pageSize;
        // Every page after page 0 has a previous one.
        bool hasPrevious = pageNo > 0;
        int totalPages = (int)Math.Ceiling(totalCount / (double)pageSize);

        return new PaginationResponse<T>
        {
            Data = items,
            HasNext = hasNext,
            HasPrevious = hasPrevious,
            CurrentPage = pageNo,
            TotalCount = totalCount,
            TotalPages = totalPages
        };
    }
}
