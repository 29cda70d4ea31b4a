using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Jalnovik.Extensions.Http;

namespace Jalnovik.AspNetCore.OData;

public abstract class ODataCrudWithUpsertControllerBase<TEntity, TDbContext> : ODataCrudControllerBase<TEntity, TDbContext>
    where TEntity : class
    where TDbContext : DbContext
{
    protected readonly TDbContext dbContext;

    protected ODataCrudWithUpsertControllerBase( TDbContext dbContext ) : base( dbContext )
    {
        this.dbContext = dbContext;
    }

    // PUT: api/Things/5
    /// <summary>
    /// Upsert a single <typeparamref name="TEntity"/>. If no entity exists for the key, the given entity is added
    /// and returned as created. Otherwise the existing entity is updated and the given entity is returned.
    /// </summary>
    [HttpPut( "{key}" )]
    [ProducesResponseType( StatusCodes.Status201Created )]
    [ProducesResponseType( StatusCodes.Status204NoContent )]
    [ProducesResponseType( StatusCodes.Status404NotFound )]
    [ProducesDefaultResponseType( typeof( ApiErrorJsonResponse<ProblemDetails> ) )]
    public override async Task<ActionResult<TEntity>> Put( Guid key, [FromBody] TEntity upsertEntity )
    {
        // FindAsync checks entities already tracked by this context before querying by primary
        // key.
        var entity = await dbContext.Set<TEntity>()
            .FindAsync( [ key ], HttpContext.RequestAborted )
            .ConfigureAwait( false );
        if ( entity == null )
        {
            dbContext.Add( upsertEntity );
            await dbContext.SaveChangesAsync( HttpContext.RequestAborted )
                .ConfigureAwait( false );

            // Both branches respond with the request body rather than a copy reloaded from the
            // database.
            return Created( upsertEntity ); // 201 Created
        }

        // The tracked entity, not upsertEntity, is what gets saved.
        UpdateModelToEntity( upsertEntity, entity );
        // Marking the entity Modified makes SaveChanges write every property, not only the ones
        // the change tracker saw change.
        dbContext.Entry( entity )
            .State = EntityState.Modified;
        await dbContext.SaveChangesAsync( HttpContext.RequestAborted )
            .ConfigureAwait( false );

        return Updated( upsertEntity );
    }
}
