/*
 * Exposes an in-memory sequence of TEntity as a read-only OData collection. Subclasses supply the
 * items by overriding Source.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Jalnovik.Extensions.Http;

namespace Jalnovik.AspNetCore.OData;

public abstract class ODataStaticReferenceBase<TEntity> : ODataController
    where TEntity : class
{
    [HttpGet]
    [EnableQuery( MaxExpansionDepth = 1 )]
    [ProducesResponseType( StatusCodes.Status200OK )]
    [ProducesDefaultResponseType( typeof( ApiErrorJsonResponse<ProblemDetails> ) )]
    public ActionResult<IQueryable<TEntity>> Get()
    {
        var query = Source();

        return Ok( query );
    }

    /// <summary>
    /// By default the sequence is empty, so GET returns an empty collection, and query options run
    /// in memory over whatever Source yields.
    /// </summary>
    protected virtual IEnumerable<TEntity> Source() => [];
}
