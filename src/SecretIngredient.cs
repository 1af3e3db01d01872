/// <summary>
/// Secret ingredients, one per entry of PlayerSave.secretIngredientsCollected.
/// </summary>
public enum SecretIngredient {
    Ingredient1 = 0,
    Ingredient2,
    Ingredient3,
    Ingredient4,
    Ingredient5
}
