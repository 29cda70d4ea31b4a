/*
 * Exposes the DbContext set of TEntity as a read-only OData collection with a single GET action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Jalnovik.Extensions.Http;

namespace Jalnovik.AspNetCore.OData;

public abstract class ODataReferenceControllerBase<TEntity, TDbContext> : ODataController
    where TEntity : class
    where TDbContext : DbContext
{
    private readonly TDbContext dbContext;

    protected ODataReferenceControllerBase( TDbContext dbContext )
    {
        this.dbContext = dbContext;
    }

    [HttpGet]
    [EnableQuery( MaxExpansionDepth = 1 )]
    [ProducesResponseType( StatusCodes.Status200OK )]
    [ProducesDefaultResponseType( typeof( ApiErrorJsonResponse<ProblemDetails> ) )]
    public ActionResult<IQueryable<TEntity>> Get()
    {
        // The set is returned unexecuted, so EnableQuery composes $filter, $orderby, paging and
        // $expand onto this query before it runs against the database.
        var query = dbContext.Set<TEntity>()
            .AsQueryable();

        return Ok( query );
    }
}
